/*
 * Reads and changes chapters in the Chapters table and keeps the Questions and Topics tables in
 * step, since their rows point to a chapter by its name. Each method sets IsBusy, opens the shared
 * _connection, runs its commands and closes the connection again before it returns. AddChapter and
 * EditChapter first call GetChaptersName to turn away a name that already exists. GetChapter
 * builds a whole Chapter from three reads: the chapter row, its topics from GetTopicInChapter, and
 * its questions. A nested call sets IsBusy to false when it ends, so the caller sets it back to
 * true afterwards.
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
	/// Returns the names of the chapters whose ParentSectionName equals section, in the order the
	/// rows are read. An unknown section gives an empty array.
	/// </summary>
	public async Task<string[]> GetChaptersName(string section)
	{
		IsBusy = true;
		MySqlCommand command = new("SELECT * FROM Chapters WHERE ParentSectionName= @Section", _connection);
		command.Parameters.AddWithValue("Section", section);
		List<string> chapters = new List<string>();

		_connection.Open();
		var reader = await command.ExecuteReaderAsync();
		while (reader.Read())
		{
			// The second column is read by position as the name, so this depends on the column
			// order of Chapters under SELECT *.
			chapters.Add((string)reader[1]);
		}
		await reader.CloseAsync();
		await _connection.CloseAsync();
		IsBusy = false;

		return chapters.ToArray();
	}

	/// <summary>
	/// Does the same as the overload above, but over the chapters of every section. AddChapter and
	/// EditChapter use it for their duplicate checks.
	/// </summary>
	public async Task<string[]> GetChaptersName()
	{
		IsBusy = true;
		MySqlCommand command = new("SELECT * FROM Chapters", _connection);
		List<string> chapters = new List<string>();

		_connection.Open();
		var reader = await command.ExecuteReaderAsync();
		while (reader.Read())
		{
			chapters.Add((string)reader[1]);
		}
		await reader.CloseAsync();
		await _connection.CloseAsync();
		IsBusy = false;

		return chapters.ToArray();
	}

	/// <summary>
	/// Inserts nothing and returns without a signal when any chapter in any section already has
	/// chapterName. For example, adding "Intro" under section B while "Intro" exists under section
	/// A does nothing.
	/// </summary>
	public async Task AddChapter(string chapterName, string parentSectionName, int timeForAnswer, int passTreshold)
	{
		IsBusy = true;
		string[] chapters = await GetChaptersName();
		// GetChaptersName set IsBusy to false as it returned, so it is set again for the insert.
		IsBusy = true;
		foreach (var chapter in chapters)
		{
			if (chapter == chapterName)
			{
				IsBusy = false;
				return;
			}
		}
		MySqlCommand insertCommand = new("INSERT INTO Chapters (ChapterName, ParentSectionName, TimeForAnswer, PassTreshold)" +
			" VALUES (@Name, @SectionName, @AnswerTime, @Pass);", _connection);
		await _connection.OpenAsync();

		insertCommand.Parameters.AddWithValue("Name", chapterName);
		insertCommand.Parameters.AddWithValue("SectionName", parentSectionName);
		insertCommand.Parameters.AddWithValue("AnswerTime", timeForAnswer);
		insertCommand.Parameters.AddWithValue("Pass", passTreshold);
		await insertCommand.ExecuteNonQueryAsync();

		await _connection.CloseAsync();
		IsBusy = false;
	}

	/// <summary>
	/// Renames a chapter in Chapters, Questions.ParentChapterName and Topics.ChapterName. If
	/// newChapterName is already taken, nothing changes. An oldChapterName with no rows makes all
	/// three updates match nothing.
	/// </summary>
	public async Task EditChapter(string newChapterName, string oldChapterName)
	{
		IsBusy = true;
		string[] existingChapters = await GetChaptersName();
		IsBusy = true;
		foreach (var chapter in existingChapters)
		{
			if (chapter == newChapterName)
			{
				IsBusy = false;
				return;
			}
		}
		MySqlCommand chapterCommand = new("UPDATE Chapters SET ChapterName= @NewName" +
			" WHERE ChapterName= @Name", _connection);
		MySqlCommand questionCommand = new("UPDATE Questions SET ParentChapterName= @NewName" +
			" WHERE ParentChapterName= @Name", _connection);
		MySqlCommand topicCommand = new("UPDATE Topics SET ChapterName= @NewName" +
			" WHERE ChapterName= @Name", _connection);

		chapterCommand.Parameters.AddWithValue("Name", oldChapterName);
		questionCommand.Parameters.AddWithValue("Name", oldChapterName);
		topicCommand.Parameters.AddWithValue("Name", oldChapterName);

		chapterCommand.Parameters.AddWithValue("NewName", newChapterName);
		questionCommand.Parameters.AddWithValue("NewName", newChapterName);
		topicCommand.Parameters.AddWithValue("NewName", newChapterName);

		// The three updates run one after another on one open connection, with no transaction
		// around them.
		await _connection.OpenAsync();
		await chapterCommand.ExecuteNonQueryAsync();
		await questionCommand.ExecuteNonQueryAsync();
		await topicCommand.ExecuteNonQueryAsync();
		await _connection.CloseAsync();

		IsBusy = false;
	}

	/// <summary>
	/// Removes the chapter row together with every question and topic that names this chapter. A
	/// name with no rows removes nothing.
	/// </summary>
	public async Task DeleteChapter(string chapterName)
	{
		IsBusy = true;
		MySqlCommand chapterCommand = new("DELETE FROM Chapters" +
			" WHERE ChapterName= @Name", _connection);
		MySqlCommand questionCommand = new("DELETE FROM Questions" +
			" WHERE ParentChapterName= @Name", _connection);
		MySqlCommand topicCommand = new("DELETE FROM Topics" +
			" WHERE ChapterName= @Name", _connection);


		chapterCommand.Parameters.AddWithValue("Name", chapterName);
		questionCommand.Parameters.AddWithValue("Name", chapterName);
		topicCommand.Parameters.AddWithValue("Name", chapterName);

		await _connection.OpenAsync();
		await chapterCommand.ExecuteNonQueryAsync();
		await questionCommand.ExecuteNonQueryAsync();
		await topicCommand.ExecuteNonQueryAsync();
		await _connection.CloseAsync();
		IsBusy = false;
	}

	/// <summary>
	/// Returns a default Chapter for a null or empty name. Otherwise it reads the settings of the
	/// chapter row, then the topics, then the questions, and builds the Chapter from them.
	/// </summary>
	public async Task<Chapter> GetChapter(string chapterName)
	{
		IsBusy = true;
		if (chapterName.IsNullOrEmpty())
		{
			IsBusy = false;
			return new();
		}
		int timeForAnswer = 0;
		int passTreshold = 0;

		//przeczytanie czasu na odpowiedz z bazy
		MySqlCommand chapterPropertiesCommand = new("SELECT * FROM Chapters" +
			" WHERE ChapterName = @Name", _connection);
		chapterPropertiesCommand.Parameters.AddWithValue("Name", chapterName);
		await _connection.OpenAsync();

		MySqlDataReader reader = await chapterPropertiesCommand.ExecuteReaderAsync();
		// Reads only the first matching row, by position: 2 ParentSectionName, 3 TimeForAnswer, 4
		// PassTreshold. A name with no row returns a default Chapter, as an empty name does.
		if (!await reader.ReadAsync())
		{
			await reader.CloseAsync();
			await _connection.CloseAsync();
			IsBusy = false;
			return new();
		}

		timeForAnswer = (int)reader[3];
		string parentSectionName = (string)reader[2];
		passTreshold = (int)reader[4];
		await reader.CloseAsync();
		// The connection is closed here because GetTopicInChapter opens and closes the same
		// _connection itself.
		await _connection.CloseAsync();

		//przeczytanie topicków z bazy
		Topic[] topics = await GetTopicInChapter(chapterName);
		// GetTopicInChapter cleared IsBusy, so it is set again for the question read.
		IsBusy = true;

		//przeczytanie pytań z bazy
		await _connection.OpenAsync();
		List<Question> questions = new();
		MySqlCommand questionCommand = new("SELECT * FROM Questions" +
			" WHERE ParentChapterName=@Name", _connection);
		questionCommand.Parameters.AddWithValue("Name", chapterName);
		reader = await questionCommand.ExecuteReaderAsync();

		while (reader.Read())
		{
			// Columns 4 to 7 fill holder[0] to holder[3]. With CorrectAnswer "24", the loop marks
			// holder[1] and holder[3] as correct. A digit outside 1 to 4 throws
			// IndexOutOfRangeException, and a character that is not a digit makes int.Parse throw.
			Answer[] holder = new Answer[4];
			Dictionary<byte, Answer> answers = new Dictionary<byte, Answer>();

			//odczyt i przypisanie informacji o poprawnych odpowiedzaich z bazy
			//bazie poprawne odpowiedzi zapisywane są w postaci liczb od 1 do 4, 
			//gdzie 1 odpowiada pierwszej odpowiedzi, 2 - drugiej, 3 - trzeciej i 4 - czwartej
			string correctanswers = (string)reader[8];

			holder[0] = new Answer((string)reader[4], false);
			holder[1] = new Answer((string)reader[5], false);
			holder[2] = new Answer((string)reader[6], false);
			holder[3] = new Answer((string)reader[7], false);

			foreach (var c in correctanswers)
			{
				var idToSet = int.Parse(c.ToString());
				holder[idToSet - 1].IsCorrect = true;
			};

			// The keys run from 1 to 4 to match the CorrectAnswer digits, so AddQuestion and
			// EditQuestion can build the string again from the keys.
			for (byte i = 0; i < holder.Length; i++)
			{
				answers.Add((byte)(i + 1), holder[i]);
			}

			// The topic is looked up by name among this chapter's topics, and Array.Find returns
			// null when none matches. Column 10 is read as the shuffle flag.
			Question question = new Question
			{
				QuestionText = (string)reader[3],
				QuestionTopic = Array.Find(topics, (p) => p.TopicName == (string)reader[2]),
				ID = (int)reader[0],
				ParentChapter = (string)reader[1],
				Answers = answers,
				ShuffleQuestions = reader.GetBoolean(10),
			};
			// A NULL Image comes back as DBNull, whose ToString is empty, so PhotoBytes stays
			// unset. Any other value, even a zero-length blob, is cast to byte[].
			if (!reader[9].ToString().IsNullOrEmpty())
			{
				question.PhotoBytes = (byte[])reader[9];
			}
			questions.Add(question);
		}
		await reader.CloseAsync();
		await _connection.CloseAsync();
		IsBusy = false;
		return new Chapter(chapterName, questions.ToArray(), topics, parentSectionName, timeForAnswer, passTreshold);
	}
}
