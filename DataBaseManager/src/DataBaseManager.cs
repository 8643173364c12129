/*
 * Plain value types describe users and quiz content: a chapter holds its questions, per-topic
 * settings, a time for answering and a pass threshold, and each question maps byte keys to answers
 * that are flagged correct or not. Because these are structs, assigning one copies its fields, but
 * the arrays and the answer dictionary inside are references, so the copies share them. Question
 * derives its set of correct answer keys from its answers each time that set is read.
 */
using Microsoft.IdentityModel.Tokens;
using MySqlConnector;
using System.Security.Cryptography;
using System.Text.Json;

namespace DataBaseManager
{
    public struct User
    {
        /// <summary>
        /// The id parameter defaults to 0, so a user built without one has Id 0.
        /// </summary>
        public User(string name, string surname, string phoneNumber, DateOnly expirationDate, string loginCode, uint id = 0)
        {
            Id = id;
            Name = name;
            Surname = surname;
            PhoneNumber = phoneNumber;
            ExpirationDate = expirationDate;
            LoginCode = loginCode;
        }


        private uint _ID;
        /// <summary>
        /// Getters are marked readonly so they can be read on readonly instances without the
        /// compiler making a defensive copy of the struct.
        /// </summary>
        public uint Id { readonly get { return _ID; } set { _ID = value; } }

        private string _Name;
        public string Name { readonly get { return _Name; } set { _Name = value; } }

        private string _Surname;
        public string Surname { readonly get { return _Surname; } set { _Surname = value; } }

        private string _PhoneNumber;
        public string PhoneNumber { readonly get { return _PhoneNumber; } set { _PhoneNumber = value; } }

        private DateOnly _ExpirationDate;
        public DateOnly ExpirationDate { readonly get { return _ExpirationDate; } set { _ExpirationDate = value; } }

        private string _LoginCode;
        public string LoginCode { readonly get { return _LoginCode; } set { _LoginCode = value; } }
    }

    public struct Chapter
    {
        /// <summary>
        /// The same questions and topicsConfig arrays are stored, not copied, so later changes to
        /// those arrays are seen by this chapter.
        /// </summary>
        public Chapter(string name, Question[] questions, Topic[] topicsConfig, string parentSectionName, int timeForAnswer, int passTreshold)
        {
            Name = name;
            Questions = questions;
            TopicsConfig = topicsConfig;
            ParentSectionName = parentSectionName;
            TimeForAnswer = timeForAnswer;
            PassTreshold = passTreshold;

        }

        private string _name;
        public string Name { readonly get { return _name; } set { _name = value; } }

        private Question[] _questions;
        public Question[] Questions { readonly get { return _questions; } set { _questions = value; } }

        private Topic[] _topicsConfig;
        public Topic[] TopicsConfig { readonly get { return _topicsConfig; } set { _topicsConfig = value; } }

        private string _parentSectionName;
        public string ParentSectionName { readonly get { return _parentSectionName; } set { _parentSectionName = value; } }


        private int _timeForAnswer;
        public int TimeForAnswer { readonly get { return _timeForAnswer; } set { _timeForAnswer = value; } }

        private int _passTreshold;
        public int PassTreshold { readonly get { return _passTreshold; } set { _passTreshold = value; } }
    }


    public struct Question
    {
        /// <summary>
        /// PhotoBytes always starts null here and has to be set through its property afterwards.
        /// The id defaults to -1, unlike User, whose default is 0.
        /// </summary>
        public Question(string questionText, Dictionary<byte, Answer> answers, Topic topic, string parrentChapter, bool shuffleQuestions, int id = -1)
        {
            PhotoBytes = null;
            ParentChapter = parrentChapter;
            ID = id;
            Answers = answers;
            QuestionTopic = topic;
            QuestionText = questionText;
            ShuffleQuestions = shuffleQuestions;
        }


        private int _id;
        public int ID { readonly get { return _id; } set { _id = value; } }

        private Dictionary<byte, Answer> _answers;
        public Dictionary<byte, Answer> Answers { readonly get { return _answers; } set { _answers = value; } }

        private Topic _topic;
        public Topic QuestionTopic { readonly get { return _topic; } set { _topic = value; } }

        private string _questionText;
        public string QuestionText { readonly get { return _questionText; } set { _questionText = value; } }

        /// <summary>
        /// A plain public field, unlike the other members, which are properties over private
        /// fields. The constructor fills it from the parrentChapter argument.
        /// </summary>
        public string ParentChapter;

        private byte[] _photoBytes;
        public byte[] PhotoBytes { readonly get { return _photoBytes; } set { _photoBytes = value; } }

        private bool _shuffleQuestions;
        public bool ShuffleQuestions { readonly get { return _shuffleQuestions; } set { _shuffleQuestions = value; } }

        /// <summary>
        /// Every read runs GetCorrectAnswers again and returns a new array, so changes to Answers
        /// show up in it and writing into the returned array leaves the question unchanged.
        /// </summary>
        public readonly byte[] CorrectAnswers { get { return GetCorrectAnswers(); } }

        private readonly byte[] GetCorrectAnswers()
        {
            // A null or empty dictionary gives an empty array, not null, so callers can take
            // Length or loop over it without a null check.
            if (Answers == null || Answers.Count == 0)
            {
                return Array.Empty<byte>();
            }

            List<byte> correctAnswers = [];
            // Keys are collected in the dictionary's enumeration order. For example, with {1:
            // correct, 2: wrong, 3: correct} this loop collects 1 and 3.
            foreach (KeyValuePair<byte, Answer> pair in Answers)
            {
                Answer answer = pair.Value;
                if (answer.IsCorrect)
                {
                    correctAnswers.Add(pair.Key);
                }
            }
            // The list is copied into an array of exactly its size, so {1, 3} becomes a
            // two-element array [1, 3].
            byte[] correctAnswerArray = new byte[correctAnswers.Count];
            int i = 0;
            foreach (byte answer in correctAnswers)
            {
                correctAnswerArray[i] = answer;
                i++;
            }
            return correctAnswerArray;
        }
    }

    public struct Answer
    {
        public Answer(string answerText, bool isCorrect)
        {
            AnswerText = answerText;
            IsCorrect = isCorrect;
        }
        private string _answerText;
        public string AnswerText { readonly get { return _answerText; } set { _answerText = value; } }

        private bool _isCorrect;
        public bool IsCorrect { readonly get { return _isCorrect; } set { _isCorrect = value; } }
    }

    public struct Topic
    {
        public Topic(string topicName, int numOfQuestions, string chapterName, int id = -1)
        {
            TopicName = topicName;
            NumOfQuestions = numOfQuestions;
            ChapterName = chapterName;
            ID = id;
        }
        /// <summary>
        /// Builds a topic with only the chapter name set: the name is empty, NumOfQuestions is 0
        /// and the ID is -1.
        /// </summary>
        public Topic(string chapterNameReq) : this("", 0, chapterNameReq, -1) { }

        private string _topicName;
        public string TopicName { readonly get { return _topicName; } set { _topicName = value; } }
        private int _numOfQuestions;
        public int NumOfQuestions { readonly get { return _numOfQuestions; } set { _numOfQuestions = value; } }
        private string _chapterName;
        public string ChapterName { readonly get { return _chapterName; } set { _chapterName = value; } }

        private int _id;
        public int ID { readonly get { return _id; } set { _id = value; } }
    }




}
