/*
 * Runs VALRALINDataBase through one pass of connect, write, read back and log in against the live
 * database. It exits with 1 when the connection fails and with 0 after the login check.
 */
using DataBaseManager;

// Stores a section, a chapter with one topic and three questions, and a user, then reads them back.
var db = VALRALINDataBase.Instance;
var connected = await db.WhaitForConnect();
// WhaitForConnect gives a pair: Key tells whether the connection opened, and Value carries the
// error whose Message is printed.
if (!connected.Key)
{
	Console.WriteLine($"No connection: {connected.Value.Message}");
	return 1;
}

await db.AddSection("Matematyka");
// The chapter is stored anew on every run, so its questions don't pile up.
await db.DeleteChapter("Ułamki");
await db.AddChapter("Ułamki", "Matematyka", 10, 50);
await db.AddTopic("Dodawanie", 3, "Ułamki");
Topic topic = new("Dodawanie", 3, "Ułamki");
string[][] questions =
[
	["1/2 + 1/2 = ?", "1", "2", "1/4", "0", "1"],
	["1/4 + 1/4 = ?", "1/8", "1/2", "2/4", "1/16", "23"],
	["1/3 + 1/3 = ?", "2/6", "1/9", "2/3", "3/9", "3"],
];
foreach (var q in questions)
{
	Dictionary<byte, Answer> answers = [];
	for (byte i = 1; i <= 4; i++)
	{
		// Answer i is correct when the sixth string holds the digit i: "23" marks answers 2 and 3,
		// and "1" marks answer 1 alone.
		answers.Add(i, new Answer(q[i], q[5].Contains(i.ToString())));
	}
	await db.AddQuestion(new Question(q[0], answers, topic, "Ułamki", false));
}
// The returned login code is what LogIn takes below, and the expiry date a year from today lets
// that login succeed.
string code = await db.AddUser("Jan", "Kowalski", "123456789", DateTime.Today.AddYears(1).ToString("yyyy-MM-dd"));

Console.WriteLine("Sections: " + string.Join(", ", (await db.GetSections()).Values));
Chapter chapter = await db.GetChapter("Ułamki");
Console.WriteLine($"Chapter {chapter.Name} in {chapter.ParentSectionName}: {chapter.TimeForAnswer} min, pass above {chapter.PassTreshold}%");
foreach (var topicConfig in chapter.TopicsConfig)
{
	Console.WriteLine($"  topic {topicConfig.TopicName}: {topicConfig.NumOfQuestions} questions an exam");
}
foreach (var question in chapter.Questions)
{
	Console.WriteLine($"  {question.QuestionText} correct: {string.Join(",", question.CorrectAnswers)}");
}
var login = await db.LogIn(code);
Console.WriteLine($"Login code {code}: {(login.Key ? "logged in" : login.Value)}");
return 0;
