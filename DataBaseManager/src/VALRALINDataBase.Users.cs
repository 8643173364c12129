/*
 * Adds users with a random login code, lists them, edits them and deletes them. Every database
 * step here sits in a try/catch that closes the connection and clears IsBusy before it rethrows,
 * so the caller sees the original exception.
 */
using Microsoft.IdentityModel.Tokens;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace DataBaseManager;

public partial class VALRALINDataBase
{	
	/// <summary>
	/// Throws before touching the database if any argument is null or empty. The login code has 10
	/// characters drawn from the 36 in _chars, which gives 36^10 possible codes. The code is
	/// returned so the caller can pass it on. expirationDate is sent as a string for the server to
	/// interpret.
	/// </summary>
	public async Task<string> AddUser(string name, string surname,
		string phoneNumer, string expirationDate)
	{
		IsBusy = true;
		if (name.IsNullOrEmpty() || surname.IsNullOrEmpty() ||
			phoneNumer.IsNullOrEmpty() || expirationDate.IsNullOrEmpty())
		{
			IsBusy = false;
			throw new Exception("One of parameters is null");
		}

		char[] stringChar = new char[10];

		for (int i = 0; i < stringChar.Length; i++)
		{
			// GetInt32(36) returns a value from 0 to 35, so every index is valid. It uses a
			// cryptographic generator rather than System.Random.
			stringChar[i] = _chars[RandomNumberGenerator.GetInt32(_chars.Length)];
		}
		var codeStr = new string(stringChar);

		MySqlCommand cmd = new("INSERT INTO Users (Name, Surname, PhoneNumber, LoginCode, ExpirationDate)" +
			" VALUES (@UserName, @UserSurname, @UserPhoneNumber, @UserLoginCode, @UserExpDate);", _connection);
		cmd.Parameters.AddWithValue("UserName", name);
		cmd.Parameters.AddWithValue("UserSurname", surname);
		cmd.Parameters.AddWithValue("UserPhoneNumber", phoneNumer);
		cmd.Parameters.AddWithValue("UserLoginCode", codeStr);
		cmd.Parameters.AddWithValue("UserExpDate", expirationDate);
		try
		{
			await _connection.OpenAsync();
			await cmd.ExecuteNonQueryAsync();
			await _connection.CloseAsync();
		}
		catch (Exception)
		{
			await _connection.CloseAsync();
			IsBusy = false;
			throw;
		}

		IsBusy = false;
		return codeStr;
	}

	/// <summary>
	/// A null or empty surname lists every user; otherwise only users whose surname matches exactly
	/// are listed. The User constructor gets columns 1, 2 and 3, the date from column 5, then
	/// column 4, and the ID from column 0.
	/// </summary>
	public async Task<User[]> GetUsers(string surname = "")
	{
		IsBusy = true;
		List<User> users = new List<User>();
		MySqlCommand command;
		if (!string.IsNullOrEmpty(surname))
		{
			command = new MySqlCommand("SELECT * FROM Users WHERE Surname= @Surname;", _connection);
			command.Parameters.AddWithValue("Surname", surname);
		}
		else
		{
			command = new MySqlCommand("SELECT * FROM Users", _connection);
		}
		try
		{
			await _connection.OpenAsync();
			MySqlDataReader reader = await command.ExecuteReaderAsync();
			while (await reader.ReadAsync())
			{

				var expirationDateTime = (DateTime)reader[5];
				var expirationDate = DateOnly.FromDateTime(expirationDateTime);
				// The ID is read as int and then converted to uint, which is unchecked by default.
				// A negative value such as -1 would become 4294967295.
				users.Add(new User(reader[1].ToString(), reader[2].ToString(), reader[3].ToString(), expirationDate, reader[4].ToString(), (uint)(int)reader[0]));
			}
			await _connection.CloseAsync();
		}
		catch (Exception)
		{
			// Closing the connection also closes the reader.
			await _connection.CloseAsync();
			IsBusy = false;
			throw;
		}
		IsBusy = false;
		return users.ToArray();
	}

	/// <summary>
	/// Updates the name, surname, phone number and expiration date of the row with user.Id; the
	/// login code is left as it is. The DateOnly value is stored as that date at 12:00.
	/// </summary>
	public async Task EditUser(User user)
	{
		IsBusy = true;
		MySqlCommand cmd = new("UPDATE Users SET Name= " + "@UserName, Surname=" + "@UserSurname,"
			+ "PhoneNumber=" + "@UserPhoneNumber, ExpirationDate=" + "@UserExpDate WHERE ID=" + " @UserID", _connection);

		cmd.Parameters.AddWithValue("UserName", user.Name);
		cmd.Parameters.AddWithValue("UserSurname", user.Surname);
		cmd.Parameters.AddWithValue("UserPhoneNumber", user.PhoneNumber);
		cmd.Parameters.AddWithValue("UserExpDate", user.ExpirationDate.ToDateTime(TimeOnly.Parse("12:00 PM")));
		// The uint Id is cast back to int, mirroring the conversion in GetUsers.
		cmd.Parameters.AddWithValue("UserID", (int)user.Id);
		
		try
		{
			await _connection.OpenAsync();
			await cmd.ExecuteNonQueryAsync();
			await _connection.CloseAsync();
		}
		catch (Exception)
		{
			await _connection.CloseAsync();
			IsBusy = false;
			throw;
		}
		IsBusy = false;
	}

	/// <summary>
	/// Deletes the user row with this id. An unknown id deletes nothing.
	/// </summary>
	public async Task DeleteUser(uint id)
	{
		IsBusy = true;
		MySqlCommand cmd = new("DELETE FROM Users WHERE ID= @UserID", _connection);
		cmd.Parameters.AddWithValue("UserID", (int)id);
		try
		{
			await _connection.OpenAsync();
			await cmd.ExecuteNonQueryAsync();
			await _connection.CloseAsync();
		}
		catch (Exception)
		{
			await _connection.CloseAsync();
			IsBusy = false;
			throw;
		}
		IsBusy = false;
	}
}
