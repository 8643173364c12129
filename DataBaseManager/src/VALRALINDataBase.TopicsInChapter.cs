/*
 * Loads the topics of one chapter as Topic objects, reading columns 0 to 3 by position as ID,
 * name, question count and chapter name.
 */
using Microsoft.IdentityModel.Tokens;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DataBaseManager;

public partial class VALRALINDataBase
{
	/// <summary>
	/// A null or empty chapterName returns an empty array without querying. An unknown chapter also
	/// gives an empty array.
	/// </summary>
	public async Task<Topic[]> GetTopicInChapter(string chapterName)
	{
		IsBusy = true;
		if (chapterName.IsNullOrEmpty())
		{
			IsBusy = false;
			return Array.Empty<Topic>();
		}
		List<Topic> topics = new();
		MySqlCommand command = new("SELECT * FROM Topics WHERE ChapterName= @Name", _connection);
		command.Parameters.AddWithValue("Name", chapterName);
		await _connection.OpenAsync();
		var reader = await command.ExecuteReaderAsync();

		while (reader.Read())
		{
			Topic topic = new Topic
			{
				ID = (int)reader[0],
				TopicName = (string)reader[1],
				NumOfQuestions = (int)reader[2],
				ChapterName = (string)reader[3],
			};
			topics.Add(topic);
		}
		await reader.CloseAsync();
		await _connection.CloseAsync();
		IsBusy = false;
		return topics.ToArray();
	}
}
