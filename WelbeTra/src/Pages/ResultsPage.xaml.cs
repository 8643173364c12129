using WelbeTra.PageViews;
using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using DataBaseManager;
namespace WelbeTra.Pages;

public partial class ResultstPage : ContentPage
{
    List<QuestionView> oldQuestionViews = new List<QuestionView>(),
        newQuestionViews=new List<QuestionView>();

    List<Question> questions = new List<Question>();

    public ResultstPage()
    {
        InitializeComponent();
    }
    
    public void Initialize(int pointsGotten,int maxPointsToGot,float percents,List<QuestionView> questionViews,bool passed,int testCompletionTime)
    {
        // Keeps the caller's list itself; the answers are read from these views when the review is
        // built.
        oldQuestionViews = questionViews;

        questionViews.ForEach(q => this.questions.Add(q.CurrentQuestion));

        ResultsLabel.Text=passed?"Zdałeś test":"Nie zdałeś testu";

        // Percent is shown as passed in, already rounded to one decimal by ExamPage.
        ResultProperties.Text = $" Uzyskałeś {pointsGotten}/{maxPointsToGot} punktów czyli {percents}%";

        // A negative duration would format with a leading minus; removing it shows the magnitude,
        // e.g. -90 becomes 00:01:30.
        string completionTime=TimeSpan.FromSeconds(testCompletionTime).ToString().Replace("-","");
        CompletionTimeLabel.Text="Uzupełnienie testu zajęło ci "+completionTime;

        FillQuestions();

    }
    void FillQuestions()
    {

        foreach(var questionView in this.oldQuestionViews)
        {
            // Each review item is a new read-only view holding the answer that was selected, so
            // the test views are not reparented.
            QuestionView newQuestionView = new QuestionView(questionView.CurrentQuestion,true,questionView.GetAnswerSelector().GetSelectedAnswer());

            QuestionsStackPanel.Children.Add(newQuestionView);
            newQuestionViews.Add(newQuestionView);
        }
    }
    protected override bool OnBackButtonPressed()
    {
        // Goes up one level to the chapter list, as the finished test already removed itself from
        // the stack; returning true stops the default single pop.
        Shell.Current.GoToAsync("..");

        Navigation.RemovePage(this);
        return true;
    }
}
