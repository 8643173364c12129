/*
 * Signs the user in with a code, prefilled from preferences. On click it strips spaces, waits for
 * the database connection, stores the code, logs in, and pushes a section page that is filled
 * before it shows. Failures show an alert and re-enable the button, except a connection failure,
 * which quits the app.
 */
using DataBaseManager;
using WelbeTra.Pages;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace WelbeTra.Pages;

public partial class LoginPage : ContentPage
{
    public LoginPage()
    {
        InitializeComponent();
        LoginCodeEntry.Text = Preferences.Get("login code", "");
    }
    private async void LoginBtn_Clicked(object sender, EventArgs e)
    {
        LoadingIndicator.IsRunning = true;

        var loginCode = LoginCodeEntry.Text;

        LoginBtn.IsEnabled = false;

        // Removes every space, so "12 34" becomes "1234", and a code of only spaces then counts as
        // empty.
        loginCode = loginCode.Replace(" ","");

        if(string.IsNullOrEmpty(loginCode))
        {
            await DisplayAlert("Błąd logowania", "Kod logowania nie został wprowadzony", "OK");
            LoginBtn.IsEnabled = true;
            LoadingIndicator.IsRunning = false;
            return;
        }

        var result = await VALRALINDataBase.Instance.WhaitForConnect();
        if(result.Key == false)
        {
            await DisplayAlert("Błąd", result.Value.Message, "OK");
            Application.Current?.Quit();
            return;
        }

        // Saved before the login check, so a rejected code is still prefilled next time.
        Preferences.Set("login code", loginCode);

        var loginInfo =await VALRALINDataBase.Instance.LogIn(loginCode);

        if(loginInfo.Key == false)
        {
            await DisplayAlert("Błąd logowania", loginInfo.Value, "OK");
            LoginBtn.IsEnabled = true;
            LoadingIndicator.IsRunning = false;
            return;
        }
        var sectionPage =new SectionSelectionPage();
        await sectionPage.Initialize();
        await Navigation.PushAsync(sectionPage);
        LoadingIndicator.IsRunning = false;
    }
}
