/*
 * Holds the single shared instance, the one MySqlConnection and the IsBusy flag that every other
 * part of this class uses. WhaitForConnect must run first, because it is the only place that
 * creates _connection.
 */
using MySqlConnector;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace DataBaseManager;

public partial class VALRALINDataBase
{
	/// <summary>
	/// A plain flag, set to true at the start of each database method and to false when it ends.
	/// Nothing waits on it or locks with it.
	/// </summary>
	public bool IsBusy;
	static VALRALINDataBase instance;
	/// <summary>
	/// These 36 characters are the alphabet AddUser draws login codes from.
	/// </summary>
	const string _chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
	MySqlConnection _connection;

	VALRALINDataBase()
	{
		IsBusy = false;
	}
	/// <summary>
	/// Creates the instance on first access and returns the same one after that. The constructor is
	/// private, so this is the only way to get one.
	/// </summary>
	public static VALRALINDataBase Instance
	{
		get
		{
			instance ??= new VALRALINDataBase();
			return instance;
		}
	}

	/// <summary>
	/// Creates a new connection each time it is called, replacing _connection, and opens and closes
	/// it once to test it. Instead of throwing, it returns (true, null) on success or (false, the
	/// exception) on failure.
	/// </summary>
	public async Task<KeyValuePair<bool, Exception>> WhaitForConnect()
	{
		IsBusy = true;
		try
		{
			// QUIZ_DB_HOST, when set, names the server in place of db.example.
			string connectionString = $"Server={Environment.GetEnvironmentVariable("QUIZ_DB_HOST") ?? "db.example"}; Port=3306; " +
					"Database=quiz_tests; User=quiz_tests; Pwd=YOUR_PASSWORD; SslMode=Preferred;";
			_connection = new MySqlConnection(connectionString);
			await _connection.OpenAsync();
			await _connection.CloseAsync();
			IsBusy = false;
			return new KeyValuePair<bool, Exception>(true, null);
		}
		catch (Exception e)
		{
			IsBusy = false;
			return new KeyValuePair<bool, Exception>(false, e);
		}
	}
}
