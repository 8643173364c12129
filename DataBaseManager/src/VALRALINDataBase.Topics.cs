/*
 * Adds, renames and deletes topics. A topic row holds an ID, a name, a question count and the name
 * of its chapter, and questions point to a topic by name within their chapter. The duplicate
 * checks go through GetTopicInChapter, so a topic name only has to be unique within its chapter.
 */
using MySqlConnector;
using System;
using System.Threading.Tasks;

namespace DataBaseManager;

public partial class VALRALINDataBase
{
	/// <summary>
	/// Returns without inserting when the chapter already has a topic with this name. The same name
	/// in a different chapter is allowed.
	/// </summary>
	public async Task AddTopic(string topic, int numOfQuestions, string chapter)
	{
		IsBusy = true;
		foreach (var top in await GetTopicInChapter(chapter))
		{
			if (top.TopicName == topic && top.ChapterName == chapter)
			{
				IsBusy = false;
				return;
			}
		}
		// GetTopicInChapter cleared IsBusy, so it is set again for the insert.
		IsBusy = true;
		MySqlCommand sqlCommand = new("INSERT INTO Topics (TopicName, NumberOfQuestions, ChapterName)" +
			" VALUES (@Topic, @Num, @Chapter)", _connection);
		sqlCommand.Parameters.AddWithValue("Topic", topic);
		sqlCommand.Parameters.AddWithValue("Num", numOfQuestions);
		sqlCommand.Parameters.AddWithValue("Chapter", chapter);

		await _connection.OpenAsync();
		await sqlCommand.ExecuteNonQueryAsync();
		await _connection.CloseAsync();

		IsBusy = false;
	}

	/// <summary>
	/// Updates the topic's name and count by id, then renames the matching questions of this
	/// chapter. If newTopicName is already in the chapter, it returns before any update.
	/// </summary>
	public async Task EditTopic(string newTopicName, string oldTopicName, int numOfQuestions, int id, string chapter)
	{
		IsBusy = true;
		foreach (var top in await GetTopicInChapter(chapter))
		{
			if (top.TopicName == newTopicName && top.ChapterName == chapter)
			{
				IsBusy = false;
				return;
			}
		}
		// The duplicate check above cleared IsBusy through GetTopicInChapter, so it is set again
		// here.
		IsBusy = true;

		MySqlCommand topicCommand = new("UPDATE Topics SET TopicName= @Topic," +
			" NumberOfQuestions= @Num WHERE ID= @Id", _connection);
		// Questions refer to topics by name, not ID, so a rename also has to rewrite
		// Questions.ParentTopic, in this chapter only.
		MySqlCommand questionCommand = new("UPDATE Questions SET ParentTopic= @NewTopic WHERE" +
			" ParentTopic= @OldTopic AND ParentChapterName= @Chapter", _connection);

		topicCommand.Parameters.AddWithValue("Topic", newTopicName);
		topicCommand.Parameters.AddWithValue("Num", numOfQuestions);
		topicCommand.Parameters.AddWithValue("Id", id);

		questionCommand.Parameters.AddWithValue("NewTopic", newTopicName);
		questionCommand.Parameters.AddWithValue("OldTopic", oldTopicName);
		questionCommand.Parameters.AddWithValue("Chapter", chapter);

		// The question update matches on the oldTopicName passed in, not on the name stored in the
		// topic row.
		await _connection.OpenAsync();
		await topicCommand.ExecuteNonQueryAsync();
		await questionCommand.ExecuteNonQueryAsync();
		await _connection.CloseAsync();

		IsBusy = false;
	}

	/// <summary>
	/// Removes the topic row by ID and every question of its chapter whose ParentTopic equals
	/// topicName. The questions go first, while the topic row still names the chapter.
	/// </summary>
	public async Task DeleteTopic(string topicName, int id)
	{
		IsBusy = true;
		MySqlCommand topicCommand = new("DELETE FROM Topics WHERE ID= @Id", _connection);
		MySqlCommand questionCommand = new("DELETE FROM Questions WHERE ParentTopic= @Topic" +
			" AND ParentChapterName= (SELECT ChapterName FROM Topics WHERE ID= @Id)", _connection);

		// Both commands use the same id. If no topic has that id, the subquery yields NULL,
		// ParentChapterName = NULL matches no row, and no questions are deleted.
		topicCommand.Parameters.AddWithValue("Id", id);
		questionCommand.Parameters.AddWithValue("Topic", topicName);
		questionCommand.Parameters.AddWithValue("Id", id);

		await _connection.OpenAsync();
		await questionCommand.ExecuteNonQueryAsync();
		await topicCommand.ExecuteNonQueryAsync();
		await _connection.CloseAsync();
		IsBusy = false;
	}
}
