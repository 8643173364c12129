/*
 * Manages the Section table, where each row has an int ID and a name. Chapters point to a section
 * by name through Chapters.ParentSectionName. AddSection and EditSection use GetSections to turn
 * away a name that is already in use. Renaming a section moves its chapters to the new name, and
 * deleting a section goes through DeleteChapter, which also removes the chapters' questions and
 * topics.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DataBaseManager;

public partial class VALRALINDataBase
{
	/// <summary>
	/// Returns without inserting when a section with exactly this name exists; the match is an
	/// ordinal, case-sensitive string comparison.
	/// </summary>
	public async Task AddSection(string sectionName)
	{
		IsBusy = true;
		var sections = await GetSections();
		// GetSections cleared IsBusy, so it is set again before the insert.
		IsBusy = true;
		foreach(var section in sections)
		{
			if(section.Value == sectionName)
			{
				IsBusy = false;
				return;
			}
		}

		MySqlCommand command = new("INSERT INTO Section (SectionName) VALUES (@Name)", _connection);
		command.Parameters.AddWithValue("Name", sectionName);
		await _connection.OpenAsync();
		await command.ExecuteNonQueryAsync();
		await _connection.CloseAsync();
		IsBusy = false;
	}

	/// <summary>
	/// Renames the section row by id and moves its chapters by oldSectonName. Nothing checks that
	/// id and oldSectonName belong to the same section. A new name that is already taken stops the
	/// method before any update.
	/// </summary>
	public async Task EditSection(string sectionName, string oldSectonName, int id)
	{
		IsBusy = true;
		var sections = await GetSections();
		IsBusy = true;
		foreach (var sec in sections)
		{
			if (sec.Value == sectionName)
			{
				IsBusy = false;
				return;
			}
		}
		MySqlCommand sectionCommand = new("UPDATE Section SET SectionName= @NameS WHERE ID=@ID", _connection);
		MySqlCommand chapterCommand = new("UPDATE Chapters SET ParentSectionName = @NameC WHERE ParentSectionName = @Section", _connection);
		sectionCommand.Parameters.AddWithValue("NameS", sectionName);
		sectionCommand.Parameters.AddWithValue("ID", id);
		chapterCommand.Parameters.AddWithValue("NameC", sectionName);
		chapterCommand.Parameters.AddWithValue("Section", oldSectonName);

		await _connection.OpenAsync();
		await sectionCommand.ExecuteNonQueryAsync();
		await chapterCommand.ExecuteNonQueryAsync();
		await _connection.CloseAsync();
		IsBusy = false;
	}

	/// <summary>
	/// Reads the chapter names first, then deletes the section row and closes the connection.
	/// DeleteChapter runs only after that, because it opens _connection itself.
	/// </summary>
	public async Task DeleteSection(int id, string section)
	{
		IsBusy = true;
		MySqlCommand sectionCommand = new("DELETE FROM Section WHERE ID=@ID", _connection);
		MySqlCommand chapterCommand = new("SELECT ChapterName FROM Chapters WHERE ParentSectionName=@Section", _connection);
		sectionCommand.Parameters.AddWithValue("ID", id);
		chapterCommand.Parameters.AddWithValue("Section", section);
		List<string> chaptersToDelete = new();

		await _connection.OpenAsync();
		var reader = await chapterCommand.ExecuteReaderAsync();
		while (await reader.ReadAsync())
		{
			chaptersToDelete.Add((string)reader[0]);
		}
		await reader.CloseAsync();

		await sectionCommand.ExecuteNonQueryAsync();

		await _connection.CloseAsync();

		foreach (string chapter in chaptersToDelete)
		{
			await DeleteChapter(chapter);
		}
		// Each DeleteChapter call clears IsBusy when it ends, so the flag is false between
		// iterations, and it is set false again here.
		IsBusy = false;
	}

	/// <summary>
	/// Maps each section ID to its name. A duplicate ID would make Dictionary.Add throw.
	/// </summary>
	public async Task<Dictionary<int, string>> GetSections()
	{
		IsBusy = true;
		Dictionary<int, string> sections = new();
		MySqlCommand command = new("SELECT * FROM Section", _connection);

		await _connection.OpenAsync();
		var reader = await command.ExecuteReaderAsync();
		while (await reader.ReadAsync())
		{
			sections.Add((int)reader[0], (string)reader[1]);
		}
		await reader.CloseAsync();

		await _connection.CloseAsync();
		IsBusy = false;
		return sections;
	}
}
