/*
 * Inserts question rows, updates them by ID and deletes them by ID. The Answers dictionary keys 1
 * to 4 go to the columns AnswerOne to AnswerFour. The keys of the correct answers are joined into
 * the CorrectAnswer string, which GetChapter parses back digit by digit. A null or empty
 * PhotoBytes is stored as a zero-length byte array rather than NULL.
 */
using Microsoft.IdentityModel.Tokens;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DataBaseManager;

public partial class VALRALINDataBase
{
	/// <summary>
	/// Needs question.QuestionTopic to be set, because its TopicName is read directly. Each answer
	/// text is taken from keys 1 to 4 of Answers.
	/// </summary>
	public async Task AddQuestion(Question question)
	{
		IsBusy = true;
		MySqlCommand cmd = new("INSERT INTO Questions (ParentChapterName," +
			" ParentTopic, Question, AnswerOne, AnswerTwo, AnswerThree, AnswerFour, CorrectAnswer, Image, Shuffle) " +
			"VALUES (@Chapter, @Topic, @Question, @AnswerOne, @AnswerTwo, @AnswerThree, @AnswerFour, @Correct, @Photo, @Shuffle)", _connection);
		cmd.Parameters.AddWithValue("Chapter", question.ParentChapter);
		cmd.Parameters.AddWithValue("Topic", question.QuestionTopic.TopicName);
		cmd.Parameters.AddWithValue("Question", question.QuestionText);
		cmd.Parameters.AddWithValue("AnswerOne", question.Answers.GetValueOrDefault((byte)1).AnswerText);
		cmd.Parameters.AddWithValue("AnswerTwo", question.Answers.GetValueOrDefault((byte)2).AnswerText);
		cmd.Parameters.AddWithValue("AnswerThree", question.Answers.GetValueOrDefault((byte)3).AnswerText);
		cmd.Parameters.AddWithValue("AnswerFour", question.Answers.GetValueOrDefault((byte)4).AnswerText);
		cmd.Parameters.AddWithValue("Photo", (question.PhotoBytes.IsNullOrEmpty()) ?
			Array.Empty<byte>() : question.PhotoBytes);
		cmd.Parameters.AddWithValue("Shuffle", question.ShuffleQuestions);
		// The correct keys are joined in the dictionary's enumeration order: answers 1 and 3
		// marked correct give "13". With no correct answer, an empty string is stored.
		string correct = "";
		foreach (var answer in question.Answers)
		{
			if (answer.Value.IsCorrect)
			{
				correct += answer.Key.ToString();
			}
		}
		cmd.Parameters.AddWithValue("Correct", correct);
		await _connection.OpenAsync();
		await cmd.ExecuteNonQueryAsync();
		await _connection.CloseAsync();
		IsBusy = false;
	}

	/// <summary>
	/// Overwrites every column of the row whose ID equals question.ID, chapter and topic included,
	/// so moving a question to another chapter also goes through here. An ID with no row changes
	/// nothing.
	/// </summary>
	public async Task EditQuestion(Question question)
	{
		IsBusy = true;
		MySqlCommand cmd = new("UPDATE Questions SET ParentChapterName= @Chapter," +
			" ParentTopic= @Topic, Question= @Question, AnswerOne= @AnswerOne," +
			" AnswerTwo= @AnswerTwo, AnswerThree= @AnswerThree, AnswerFour= @AnswerFour," +
			" CorrectAnswer= @Correct, Image=@Photo, Shuffle=@Shuffle WHERE ID= @id", _connection);
		cmd.Parameters.AddWithValue("Chapter", question.ParentChapter);
		cmd.Parameters.AddWithValue("Topic", question.QuestionTopic.TopicName);
		cmd.Parameters.AddWithValue("Question", question.QuestionText);

		cmd.Parameters.AddWithValue("AnswerOne", question.Answers.GetValueOrDefault((byte)1).AnswerText);
		cmd.Parameters.AddWithValue("AnswerTwo", question.Answers.GetValueOrDefault((byte)2).AnswerText);
		cmd.Parameters.AddWithValue("AnswerThree", question.Answers.GetValueOrDefault((byte)3).AnswerText);
		cmd.Parameters.AddWithValue("AnswerFour", question.Answers.GetValueOrDefault((byte)4).AnswerText);
		cmd.Parameters.AddWithValue("ID", question.ID);
		cmd.Parameters.AddWithValue("Photo", (question.PhotoBytes.IsNullOrEmpty()) ?
			Array.Empty<byte>() : question.PhotoBytes);
		cmd.Parameters.AddWithValue("Shuffle", question.ShuffleQuestions);

		// The CorrectAnswer string is built here in the same way as in AddQuestion.
		string correct = "";
		foreach (var answer in question.Answers)
		{
			if (answer.Value.IsCorrect)
			{
				correct += answer.Key.ToString();
			}
		}
		cmd.Parameters.AddWithValue("Correct", correct);

		await _connection.OpenAsync();
		await cmd.ExecuteNonQueryAsync();
		await _connection.CloseAsync();
		IsBusy = false;
	}

	/// <summary>
	/// Removes one question by its ID. An unknown ID removes nothing.
	/// </summary>
	public async Task DeleteQuestion(int id)
	{
		IsBusy = true;
		MySqlCommand command = new("DELETE FROM Questions WHERE ID=@id", _connection);
		command.Parameters.AddWithValue("id", id);
		await _connection.OpenAsync();
		await command.ExecuteNonQueryAsync();
		await _connection.CloseAsync();
		IsBusy = false;
	}
}
