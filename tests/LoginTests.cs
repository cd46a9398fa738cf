using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoginTests
{
	static LoginUIManager Ui { get { return LoginUIManager.instance; } }

	static string Info(tk2dUIItem button)
	{
		return button.transform.Find("Info").GetComponent<Text>().text;
	}

	[Fact]
	public void LogInWithNameAndPasswordLoadsTheCloudSaveThenTitle()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Server.AddUser("ann", "pw1", "ann@example.com").Save = "{\"form\":\"cube\",\"theme\":\"FF8000FF\"}";
			world.Boot();
			Assert.True(Ui.LoginPanel.gameObject.activeSelf);
			Ui.LoginInputName.text = "ann";
			Ui.LoginInputPass.text = "pw1";
			Ui.SubmitButton.Press();
			Assert.True(world.WaitScene("Title"));
			Assert.Equal("ann", NetworkManager.loggedInUsername);
			Assert.Equal(world.Server.FindUser("ann").Id, NetworkManager.loggedInUserID);
			Assert.Equal("cube", SaveManager.Form);
			Assert.Equal("ann", PlayerPrefs.GetString("lastUsername"));
		}
	}

	[Fact]
	public void WrongPasswordShowsTheErrorAndStays()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Server.AddUser("ann", "pw1", "ann@example.com");
			world.Boot();
			Ui.LoginInputName.text = "ann";
			Ui.LoginInputPass.text = "nope";
			Ui.SubmitButton.Press();
			Engine.Run(2f);
			Assert.Equal(CuriousLocalization.GetLocalizedString("error-codes/invalid-login"), Info(Ui.SubmitButton));
			Assert.NotEqual("", Info(Ui.SubmitButton));
			Assert.DoesNotContain("Title", Engine.LoadedScenes);
		}
	}

	[Fact]
	public void SavedLoginLogsInAutomatically()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Server.AddUser("bob", "pw2", "bob@example.com");
			world.SaveLogin("bob", "pw2");
			world.Boot();
			Assert.True(world.WaitScene("Title"));
			Assert.Equal("bob", NetworkManager.loggedInUsername);
			Assert.NotNull(world.Server.FindUser("bob").Save);
			Assert.NotEqual("pw2", PlayerPrefs.GetString("lastPassword"));
			Assert.Equal("pw2", NetworkManager.LoadPassword());
		}
	}

	[Fact]
	public void AutoLoginWhoseCloudLoadFailsShowsTheLoginInPlace()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Server.AddUser("hal", "pw", "hal@example.com");
			world.Server.TokenKey = "another key";
			world.SaveLogin("hal", "pw");
			world.Boot();
			Engine.Run(2f);
			Assert.Equal(CuriousLocalization.GetLocalizedString("error-codes/invalid-signature"), Info(Ui.SubmitButton));
			Assert.True(Ui.LoginPanel.gameObject.activeSelf);
			Assert.Equal(850f, Ui.Title.localPosition.y);
		}
	}

	[Fact]
	public void CreateAnAccountStoresItsFirstSave()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Boot();
			Ui.SignupButton.Press();
			Engine.Run(1f);
			Ui.CreateInputName.text = "cara";
			Ui.CreateInputPass.text = "pw3";
			Ui.CreateInputEmail.text = "cara@example.com";
			Ui.CreateButton.Press();
			Assert.True(world.WaitScene("Title"));
			Assert.Equal("cara", NetworkManager.loggedInUsername);
			Assert.NotNull(world.Server.FindUser("cara").Save);
			Assert.Equal("cara", PlayerPrefs.GetString("lastUsername"));
		}
	}

	[Fact]
	public void EmptyNameShowsTheServersError()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Boot();
			Ui.SignupButton.Press();
			Engine.Run(1f);
			Ui.CreateInputPass.text = "pw3";
			Ui.CreateInputEmail.text = "x@example.com";
			Ui.CreateButton.Press();
			Engine.Run(2f);
			Assert.Equal(CuriousLocalization.GetLocalizedString("error-codes/invalid-username"), Info(Ui.CreateButton));
			Assert.DoesNotContain("Title", Engine.LoadedScenes);
		}
	}

	[Fact]
	public void GuestPlaysWithoutAnAccount()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Boot();
			Assert.True(Ui.GuestButton.Press());
			Assert.True(world.WaitScene("Title"));
			string name = NetworkManager.loggedInUsername;
			Assert.StartsWith("guest", name);
			Assert.True(world.Server.FindUser(name).Guest);
			Assert.NotNull(world.Server.FindUser(name).Save);
		}
	}

	[Fact]
	public void RecoverCodeResetsThePassword()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Server.AddUser("dan", "old", "dan@example.com");
			world.Boot();
			Ui.RecoverPasswordButton.Press();
			Engine.Run(1f);
			Ui.RecoverInputEmail.text = "dan@example.com";
			Ui.RecoverButton.Press();
			Assert.True(Engine.RunUntil(() => Ui.RecoverCodePanel.gameObject.activeSelf && !Ui.RecoverPanel.gameObject.activeSelf, 10f));
			Ui.RecoverInputCode.text = world.Server.GetRecoverCode("dan");
			Ui.RecoverInputPass.text = "new";
			Ui.RecoverCodeButton.Press();
			Assert.True(world.WaitScene("Title"));
			Assert.Equal("new", world.Server.FindUser("dan").Password);
			Assert.Equal("dan", NetworkManager.loggedInUsername);
		}
	}

	[Fact]
	public void OutdatedClientBlanksTheLoginAndShowsTheBlocker()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Server.MinClientVersion = SaveManager.ClientVersion + 1;
			world.Server.AddUser("eve", "pw", "eve@example.com");
			world.Boot();
			Assert.False(PersistantUI.instance.Blocker.activeSelf);
			Ui.LoginInputName.text = "eve";
			Ui.LoginInputPass.text = "pw";
			Ui.SubmitButton.Press();
			Engine.Run(2f);
			Assert.True(SaveManager.IsOutdated);
			Assert.False(Ui.LoginPanel.gameObject.activeSelf);
			Assert.True(PersistantUI.instance.Blocker.activeSelf);
			Assert.Equal(CuriousLocalization.GetLocalizedString("error-codes/client-outdated"), PersistantUI.instance.Blocker.transform.Find("Text").GetComponent<Text>().text);
			Assert.Equal("", PlayerPrefs.GetString("lastUsername"));
		}
	}

	static tk2dUIItem DialogButton(string dialog, string button)
	{
		return PersistantUI.instance.DialogAnchor.Find(dialog + "/Dialog/" + button).GetComponent<tk2dUIItem>();
	}

	[Fact]
	public void LogOutClearsTheSavedLoginAndReturnsToLogin()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Server.AddUser("fay", "pw", "fay@example.com");
			world.EnterTitle("fay", "pw");
			Engine.Run(2f);
			PersistantUI.instance.ShowSettingsDialog();
			Engine.Run(1f);
			DialogButton("SettingsDialog", "LogoutButton").Press();
			Assert.True(Engine.RunUntil(() => Engine.LoadedScenes.FindAll(s => s == "Login").Count == 2, 10f));
			Engine.Run(1f);
			Assert.Equal("", PlayerPrefs.GetString("lastUsername"));
			Assert.True(Ui.LoginPanel.gameObject.activeSelf);
		}
	}

	[Fact]
	public void GuestMigratesToAFullAccount()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Boot();
			Ui.GuestButton.Press();
			Assert.True(world.WaitScene("Title"));
			string guest = NetworkManager.loggedInUsername;
			Engine.Run(2f);
			PersistantUI.instance.ShowSettingsDialog();
			Engine.Run(1f);
			DialogButton("SettingsDialog", "MigrateButton").Press();
			Assert.True(world.WaitScene("Migrate"));
			Engine.Run(2f);
			MigrateUIManager migrate = Object.FindObjectOfType<MigrateUIManager>();
			migrate.MigrateInputName.text = "gil";
			migrate.MigrateInputPass.text = "pw";
			migrate.MigrateInputEmail.text = "gil@example.com";
			migrate.MigrateButton.Press();
			Assert.True(Engine.RunUntil(() => Engine.LoadedScenes.FindAll(s => s == "Title").Count == 2, 20f));
			Assert.Null(world.Server.FindUser(guest));
			Assert.False(world.Server.FindUser("gil").Guest);
			Assert.Equal("gil", NetworkManager.loggedInUsername);
			Assert.Equal("gil", PlayerPrefs.GetString("lastUsername"));
		}
	}
}
