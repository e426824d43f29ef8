/*
 * Tests for the login menu. Each test loads the Login scene and grabs its MenuLogin before typing,
 * ticking or pressing. It then checks the dialogs, the stored PlayerPrefs, or the console lines
 * the host writes. Voucher checks go to the test server, or to an unused port to simulate no
 * network.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoginTests : TourTest
{
    /// <summary>
    /// The menu is found before the lines run, so the returned object is the one the commands act
    /// on.
    /// </summary>
    static MenuLogin Login(params string[] lines)
    {
        Do("scene Login");
        var login = Find<MenuLogin>();
        Do(lines);
        return login;
    }

    [Fact]
    public void Start_fills_in_the_last_voucher_and_the_user_name()
    {
        // These values are left from an earlier session, and Start reads them back into the two
        // inputs.
        PlayerPrefs.SetString("Code", "ABC123");
        PlayerPrefs.SetString("Username", "Ann");
        var login = Login();
        Assert.Equal("ABC123", login.passwordInput.text);
        Assert.Equal("Ann", login.userInput.text);
    }

    [Fact]
    public void Username_stores_the_typed_name()
    {
        Login("type userInput Ann", "username");
        Assert.Equal("Ann", PlayerPrefs.GetString("Username"));
    }

    [Fact]
    public void OpenTermsAndConditions_opens_the_terms_page()
    {
        Login("openTermsAndConditions");
        Assert.Contains("open URL http://vendor.example/tos/tos.htm", Lines());
    }

    [Fact]
    public void Login_with_an_empty_voucher_shows_the_field_error_and_sends_nothing()
    {
        // The terms are ticked but no voucher is typed. The field error shows inside the
        // still-open login dialog, and no error dialog appears.
        var login = Login("tick termsAndConditions", "login");
        Assert.True(login.paswordError.activeSelf);
        Assert.True(login.dialogLogin.activeSelf);
        Assert.False(login.dialogError.activeSelf);
    }

    [Fact]
    public void Login_without_the_terms_shows_ErrorTerms_in_the_chosen_language()
    {
        // The terms are unticked, so ErrorTerms comes before any request. Its text follows the
        // language stored under localization.
        PlayerPrefs.SetString("localization", "EL");
        var login = Login("type passwordInput ABC123", "login");
        Assert.True(login.dialogError.activeSelf);
        Assert.False(login.dialogLogin.activeSelf);
        Assert.Equal("Παρακαλούμε αποδεχτείτε τους όρους χρήσης.", Text(login.dialogError, 3));
    }

    [Fact]
    public void Login_shows_the_licence_services_refusal()
    {
        // The server refuses the voucher. Child 3 of the dialog content stays hidden, child 4
        // carries the message, and isPurchase is never written.
        var login = Login("type passwordInput ABC123", "tick termsAndConditions", "login");
        Assert.True(login.dialogError.activeSelf);
        Assert.False(Child(login.dialogError, 0, 3).activeSelf);
        Assert.Equal("The voucher ABC123 is not valid.", Text(login.dialogError, 4));
        Assert.False(PlayerPrefs.HasKey("isPurchase"));
    }

    [Fact]
    public void Login_with_no_server_shows_ErrorNetwork()
    {
        // A port that was found free and left unbound refuses the connection, so ErrorNetwork
        // shows in the default English.
        Host.server = "http://127.0.0.1:" + FreePort();
        var login = Login("type passwordInput ABC123", "tick termsAndConditions", "login");
        Assert.True(login.dialogError.activeSelf);
        Assert.Equal("No connection. Please check your network and try again.", Text(login.dialogError, 3));
    }

    [Fact]
    public void GotoMenu_opens_the_map()
    {
        Login("gotoMenu");
        Assert.Equal("2_Menu", PlayerLoop.scene);
    }

    [Fact]
    public void DownloadLogo_shows_the_stored_logo_and_nothing_without_one()
    {
        // With no Logo key, DownloadLogo leaves the sprite empty. Once Logo points at the served
        // logo.png, the sprite's texture has width 1.
        var logo = Login().CustomLogo.GetComponent<Image>();
        Do("DownloadLogo");
        Assert.Null(logo.sprite);
        PlayerPrefs.SetString("Logo", Server + "/Kos/logo.png");
        Do("DownloadLogo");
        Assert.Equal(1, logo.sprite.texture.width);
    }
}
