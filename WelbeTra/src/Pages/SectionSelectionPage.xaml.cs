/*
 * Shows one button per section fetched from the database and opens a chapter page for the tapped
 * one. Initialize fills the page and must be awaited before the page is pushed. During a tap, all
 * section buttons are disabled until the chapter page has loaded and been pushed or skipped, so a
 * second tap cannot start another load.
 */
using DataBaseManager;
using WelbeTra.Pages;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Threading.Tasks;

namespace WelbeTra.Pages;

public partial class SectionSelectionPage : ContentPage
{
    List<Button> _buttons=new List<Button> { };
    public SectionSelectionPage()
    {
        InitializeComponent();
    }
    public async Task Initialize()
    {
        Dictionary<int,string> sections=await VALRALINDataBase.Instance.GetSections();
        _buttons.Clear();
        foreach (var pair in sections)
        {
            Button sectionButton=CreateSectionButton(pair.Value);
            SectionStackPanel.Children.Add(sectionButton);
            sectionButton.Clicked+=async (s, ev) => 
            {
               _buttons.ForEach(b =>
                {
                    b.IsEnabled = false;
                });

                ChapterSelectionPage chapterSelection=new ChapterSelectionPage();

                if (s is Button but)
                {
                    // The chapter page looks the section up by the name shown on the button, not
                    // by the dictionary key.
                    string sectionName = but.Text;
                    // A section with no chapters pushes no page.
                    if (await chapterSelection.Initialize(sectionName))
                        await Navigation.PushAsync(chapterSelection);
                }

                _buttons.ForEach (b =>
                {
                    b.IsEnabled= true;
                });
            };
            _buttons.Add(sectionButton);
            
        }
    }

    /// <summary>
    /// Returning true after quitting stops the default pop, which would otherwise go back to the
    /// login page.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        Application.Current?.Quit();
        return true;
    }

    private Button CreateSectionButton(string sectionName)
    {
        Button button = new Button();
        button.Margin=new Thickness(10);
        button.BackgroundColor=Color.FromArgb("#2b2d31");
        button.TextColor=Color.FromArgb("#f0f1f3");
        button.Background = Color.FromArgb("#2b2d31");
        button.Text = sectionName;
        button.FontSize = 20;
        return button;
    }
}
