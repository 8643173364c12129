/*
 * Checks a login code against the Users table and returns whether the login succeeds, together
 * with a message for the user.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DataBaseManager;

public partial class VALRALINDataBase
{
	/// <summary>
	/// Returns (true, "") when the first row with this code has an expiration date of today or
	/// later. It returns (false, message) when that date is before today, and (false, another
	/// message) when no row matches. Only the date part counts, so a licence that ends today still
	/// logs in.
	/// </summary>
	public async Task<KeyValuePair<bool, string>> LogIn(string loginCode)
	{
		IsBusy = true;
		bool found = false;

		MySqlCommand command = new("SELECT * FROM Users WHERE LoginCode= @Login", _connection);
		command.Parameters.AddWithValue("Login", loginCode);
		await _connection.OpenAsync();

		var reader = await command.ExecuteReaderAsync();
		while (await reader.ReadAsync())
		{
			found = true;
			var expirationDateTime = (DateTime)reader[5];
			var expirationDate = DateOnly.FromDateTime(expirationDateTime);
			var today = DateOnly.FromDateTime(DateTime.Now);
			if (expirationDate < today)
			{
				await reader.CloseAsync();
				await _connection.CloseAsync();
				IsBusy = false;
				return new(false, "Twoja licencja straciła ważność.");
			}
			// Only the first matching row is checked; any further rows with the same code are
			// ignored.
			break;
		}

		if (found)
		{
			await reader.CloseAsync();
			await _connection.CloseAsync();
			IsBusy = false;
			return new(true, "");
		}

		await reader.CloseAsync();
		await _connection.CloseAsync();
		IsBusy = false;
		return new(false, "Nie znaleziono użytkownika. Sprawdź poprwność kodu logowania");
	}
}
