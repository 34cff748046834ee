/*
 * Drives the app through its account screens as a user would: login with its checks, saved logins,
 * registration with an emailed code, password reset, scheduled deletion and restore, and the
 * heartbeat and links shown after login. Each test makes fresh users with TestHost.NewUser,
 * launches a Screen, then types, taps and waits for texts, pages or dialogs. The results are
 * checked on both sides: in the device's Preferences and SecureStorage, and in the server's
 * TestHost.Store. The waits come between steps because the app answers asynchronously, so an
 * assert made straight after a tap could run before the app has handled it.
 */
using LORNEZA.Helpers;
using LORNEZA.Services;
using Stubs.Device;
using Xunit;

namespace LORNEZA.Tests;

public class AccountTests
{
    /// <summary>
    /// Fills both login fields and submits. It does not wait, so each caller follows it with the
    /// text or page it expects.
    /// </summary>
    private static void LogInWith(Screen screen, string email, string password)
    {
        screen.Type("Email or Phone Number", email);
        screen.Type("Password", password);
        screen.Tap("Log In");
    }

    [Fact]
    public async Task Log_in_checks_fields_password_suspension_and_pending_deletion()
    {
        var user = TestHost.NewUser();
        var screen = TestHost.Launch();
        // Submitting with both fields empty must be refused before any credentials are checked.
        screen.Tap("Log In");
        await screen.WaitForText("Please enter both email and password.");

        LogInWith(screen, user.Email, "wrong");
        await screen.WaitForText("Invalid email or password.");

        LogInWith(screen, user.Email, user.Password);
        await screen.WaitForPage<Home>();
        Assert.Contains("Hey, Thandi", screen.Render());
        // A successful login saves the email in Preferences, the password in SecureStorage and the
        // user id under LoggedInUsersId.
        Assert.Equal(user.Email, Preferences.Get("SavedEmail", ""));
        Assert.Equal(user.Password, await SecureStorage.GetAsync("SavedPassword"));
        Assert.Equal(user.Id, Preferences.Get("LoggedInUsersId", 0));
        // LastSeen changes only when a heartbeat reaches the server, so this shows the heartbeat
        // started after login.
        await TestHost.Until(() => user.LastSeen != null);

        var suspended = TestHost.NewUser("Sizwe");
        (suspended.IsSuspended, suspended.SuspendReason) = (true, "Suspended for spamming invites.");
        screen = TestHost.Launch();
        LogInWith(screen, suspended.Email, suspended.Password);
        await screen.WaitForText("Suspended for spamming invites.");

        var leaving = TestHost.NewUser("Ayanda");
        leaving.DeletionScheduledFor = new DateTime(2027, 3, 1);
        // Logs in with the phone number rather than the email, on the same screen that showed the
        // suspension message.
        LogInWith(screen, leaving.PhoneNumber, leaving.Password);
        await screen.WaitForPage<RestoreAccountPage>();
        // The scheduled deletion date is shown written out as day, month name and year.
        await screen.WaitForText("1 March 2027");
        screen.Tap("Restore My Account");
        (await screen.WaitForDialog()).Answer("OK");
        await screen.WaitForPage<MainPage>();
        Assert.Null(leaving.DeletionScheduledFor);
        // Logs in again without retyping; reaching Home shows the restored account is now
        // accepted.
        screen.Tap("Log In");
        await screen.WaitForPage<Home>();
    }

    [Fact]
    public async Task A_saved_login_opens_home_unless_the_account_was_suspended()
    {
        var user = TestHost.NewUser();
        await TestHost.LogIn(user);
        // Relaunches with newPhone: false so the device state from TestHost.LogIn is kept, and the
        // saved login opens Home without typing.
        var screen = TestHost.Launch(newPhone: false);
        await screen.WaitForPage<Home>();

        user.IsSuspended = true;
        screen = TestHost.Launch(newPhone: false);
        // Once the account is suspended, the relaunch wipes the saved email and password and stays
        // on MainPage instead of opening Home.
        await TestHost.Until(() => Preferences.Get("SavedEmail", "") == "");
        Assert.Null(await SecureStorage.GetAsync("SavedPassword"));
        Assert.IsType<MainPage>(screen.CurrentPage);
    }

    [Fact]
    public async Task Registration_verifies_the_emailed_code_then_creates_the_account()
    {
        var screen = TestHost.Launch();
        screen.Tap("Create Account");
        await screen.WaitForPage<Registration>();
        screen.Type("Name", "Naledi");
        screen.Type("Surname", "Dube");
        screen.Type("Email", "naledi@mail.example");
        screen.Type("Phone Number", "012 345 6789");
        screen.Type("Password", "party123");
        screen.Tap("Send Verification Code");
        // This number is refused as a mobile number, while the next one, which also has spaces, is
        // accepted.
        await screen.WaitForText("Please enter a valid South African mobile number.");

        screen.Type("Phone Number", "083 555 0101");
        screen.Tap("Send Verification Code");
        await screen.WaitForPage<VerificationPage>();
        var first = TestHost.LastCode("naledi@mail.example");

        // Picks a wrong code that can never equal the real one: if the sent code is 111111 it
        // types 222222, otherwise 111111.
        screen.Type("Verification Code", first == "111111" ? "222222" : "111111");
        screen.Tap("Verify");
        await screen.WaitForText("Verification failed.");

        screen.Tap("Resend Code");
        await screen.WaitForText("New verification code sent.");
        var second = TestHost.LastCode("naledi@mail.example");
        screen.Type("Verification Code", second);
        screen.Tap("Verify");
        Assert.Equal("Verification successful!", (await screen.WaitForDialog()).Message);
        screen.Dialog.Answer("OK");
        await screen.WaitForPage<MainPage>();
        var created = TestHost.Store.Users.Single(u => u.Email == "naledi@mail.example");
        // The local number is stored in international form: the leading 0 is replaced by +27 and
        // the spaces are dropped.
        Assert.Equal(("+27835550101", "party123"), (created.PhoneNumber, created.Password));

        screen.Tap("Create Account");
        screen.Type("Name", "Naledi");
        screen.Type("Surname", "Dube");
        // The same address in capitals still counts as taken, so the duplicate check ignores case.
        // The refusal comes only after the code is verified.
        screen.Type("Email", "NALEDI@mail.example");
        screen.Type("Phone Number", "0835550102");
        screen.Type("Password", "x");
        screen.Tap("Send Verification Code");
        await screen.WaitForPage<VerificationPage>();
        screen.Type("Verification Code", TestHost.LastCode("NALEDI@mail.example"));
        screen.Tap("Verify");
        Assert.Equal("An account with this email already exists.", (await screen.WaitForDialog()).Message);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Forgot_password_sends_a_code_by_email_or_sms_and_sets_a_new_password(bool byEmail)
    {
        var user = TestHost.NewUser();
        // The stored number starts with +27. Dropping those three characters and prepending 0
        // gives the local form, so the reset is also tried with a local number.
        var identifier = byEmail ? user.Email : "0" + user.PhoneNumber[3..];
        var screen = TestHost.Launch();
        screen.Tap("Reset it");
        await screen.WaitForPage<ForgotPassword>();
        screen.Type("Email or Phone Number", identifier);
        screen.Tap("Send Verification Code");
        await screen.WaitForPage<ForgotPasswordVerification>();
        // The channel of the last message in the outbox shows whether the code went by email or by
        // SMS.
        Assert.Equal(byEmail ? "email" : "sms", TestHost.Store.Outbox.Last().Channel);
        var code = TestHost.LastCode(identifier);

        screen.Type("Verification Code", code == "111111" ? "222222" : "111111");
        screen.Tap("Verify");
        await screen.WaitForText("Verification code is incorrect.");
        screen.Type("Verification Code", code);
        screen.Tap("Verify");
        (await screen.WaitForDialog()).Answer("OK");
        await screen.WaitForPage<Create_New_Password>();

        screen.Type("New Password", "fresh-start");
        // The confirmation differs by one letter, so the mismatch check is reached.
        screen.Type("Confirm Password", "fresh-stort");
        screen.Tap("Save Password");
        await screen.WaitForText("The passwords do not match.");
        screen.Type("Confirm Password", "fresh-start");
        screen.Tap("Save Password");
        (await screen.WaitForDialog()).Answer("OK");
        await screen.WaitForPage<MainPage>();
        LogInWith(screen, user.Email, "fresh-start");
        await screen.WaitForPage<Home>();
    }

    [Fact]
    public async Task Deleting_the_account_takes_the_password_then_the_emailed_code()
    {
        var user = TestHost.NewUser();
        var screen = await TestHost.LogIn(user);
        var heartbeat = ServiceHelper.GetService<HeartbeatService>();
        Assert.True(heartbeat.IsRunning);
        screen.Tap("Delete Account");
        await screen.WaitForPage<DeleteAccountPage>();
        screen.Tap("Continue");
        screen.Tap("Send Confirmation Code");
        await screen.WaitForText("Please enter your password.");
        screen.Type("Password", "wrong");
        screen.Tap("Send Confirmation Code");
        await screen.WaitForText("Incorrect password.");
        screen.Type("Password", user.Password);
        screen.Tap("Send Confirmation Code");
        // The address is shown masked after its first letter; the next line checks that the full
        // email never appears.
        await screen.WaitForText("We sent a code to t*");
        Assert.DoesNotContain(user.Email, screen.Render());

        // A three-digit entry is refused with a prompt for the 6-digit code.
        screen.Type("6-digit code", "123");
        screen.Tap("Delete My Account");
        await screen.WaitForText("Enter the 6-digit code from your email.");
        var first = TestHost.LastCode(user.Email);
        screen.Tap("Resend code");
        await screen.WaitForText("New code sent to");
        var code = TestHost.LastCode(user.Email);
        // At least two messages went to the user, one for the first code and one for the resend,
        // and only the latest code is used.
        Assert.True(TestHost.Store.Outbox.Count(m => m.To == user.Email) >= 2);

        screen.Type("6-digit code", code);
        screen.Tap("Delete My Account");
        (await screen.WaitForDialog()).Answer("Delete");
        Assert.Equal("Account scheduled for deletion", (await screen.WaitForDialog()).Title);
        screen.Dialog.Answer("OK");
        await screen.WaitForPage<MainPage>();
        // Deletion is scheduled 90 days after today's UTC date, at midnight.
        Assert.Equal(DateTime.UtcNow.Date.AddDays(90), user.DeletionScheduledFor);
        Assert.Equal("", Preferences.Get("SavedEmail", ""));
        // Scheduling the deletion also clears the saved login and stops the heartbeat service.
        Assert.False(heartbeat.IsRunning);

        LogInWith(screen, user.Email, user.Password);
        await screen.WaitForPage<RestoreAccountPage>();
        screen.Tap("Restore My Account");
        Assert.Equal("Account restored", (await screen.WaitForDialog()).Title);
    }

    [Fact]
    public async Task Legal_links_wallet_and_the_background_heartbeat()
    {
        var user = TestHost.NewUser();
        var screen = await TestHost.LogIn(user);
        await TestHost.Until(() => user.LastSeen != null);

        // LastSeen is cleared so that only a new heartbeat can set it again.
        user.LastSeen = null;
        Phone.BringToForeground();
        await Task.Delay(300);
        // Coming to the foreground without first going to the background sends no heartbeat within
        // 300 ms; only the background-then-foreground cycle below does.
        Assert.Null(user.LastSeen);
        Phone.SendToBackground();
        Phone.BringToForeground();
        await TestHost.Until(() => user.LastSeen != null);

        screen.Tap("Wallet");
        await screen.WaitForPage<Wallet>();
        screen.Render();
        screen.Tap(1);
        await screen.WaitForPage<Home>();

        screen = TestHost.Launch();
        // Earlier opens are cleared so the count below counts only the three legal links.
        Phone.Opened.Clear();
        screen.Tap("Terms");
        screen.Tap("Privacy");
        screen.Tap("Community");
        await TestHost.Until(() => Phone.Opened.Count == 3);
        // All three links open the same legal page in the browser.
        Assert.All(Phone.Opened, o => Assert.Equal("browser https://app.example/#legal", o));
    }
}
