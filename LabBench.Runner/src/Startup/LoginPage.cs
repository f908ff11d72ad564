/*
 * Wizard page that checks a username and an optional password against the user store and, on Next,
 * hands the matched user to the owning StartupWizard. Each activation clears both fields and
 * removes the wizard buttons; typing a username enables the password box and Next. An unknown user
 * or a wrong password is reported in a message box, and the page cancels the step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LabBench.Storage;
using LabBench.UI.Wizard;

namespace LabBench.Runner.Startup
{
  public class LoginPage : InternalWizardPage
  {
    public LoginPage(StartupWizard owner)
    {
      InitializeComponent();

      this.owner = owner;
      this.db = StorageDB.Users;
    }

    private void LoginPage_SetActive(object sender, CancelEventArgs e)
    {
      Username.Text = "";
      Password.Text = "";
      Password.Enabled = false;
      SetWizardButtons(WizardButtons.None);
    }

    private void LoginPage_WizardNext(object sender, WizardPageEventArgs e)
    {
      try
      {
        // Existence is checked first so GetUser is only called for a known name.
        if (!db.Exists(Username.Text))
          throw new InvalidOperationException("User [ " + Username.Text + " ] does not exists in the system");

        var user = db.GetUser(Username.Text);
        // Users without password protection are accepted whatever the password box holds.
        if (user.PasswordProtected)
        {
          if (!user.CheckPassword(Password.Text))
          {
            throw new InvalidOperationException("Invalid password for user [ " + user.Name + " ]");
          }
        }
        // Reached only after every check passes, so a failed attempt leaves owner.User unchanged.
        owner.User = user;
      }
      catch (Exception ex)
      {
        MessageBox.Show(this, ex.Message, "Invalid Username or password", MessageBoxButtons.OK, MessageBoxIcon.Error);
        // Cancelling keeps the wizard on this page so the user can retry.
        e.Cancel = true;
      }
    }

    private void Username_TextChanged(object sender, EventArgs e)
    {
      // Only an empty string disables Next; a name of spaces still enables it.
      if (string.IsNullOrEmpty(Username.Text))
      {
        Password.Enabled = false;
        SetWizardButtons(WizardButtons.None);
      }
      else
      {
        Password.Enabled = true;
        SetWizardButtons(WizardButtons.Next);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.Username = new TextBox();
      this.label1 = new Label();
      this.label2 = new Label();
      this.Password = new TextBox();
      this.SuspendLayout();
      //
      // Banner
      //
      this.Banner.Size = new Size(507, 64);
      this.Banner.Subtitle = "Please login to the system";
      this.Banner.Title = "Login";
      //
      // Username
      //
      this.Username.Location = new Point(119, 80);
      this.Username.Name = "Username";
      this.Username.Size = new Size(373, 22);
      this.Username.TabIndex = 1;
      this.Username.TextAlign = HorizontalAlignment.Center;
      this.Username.TextChanged += new EventHandler(this.Username_TextChanged);
      //
      // label1
      //
      this.label1.AutoSize = true;
      this.label1.Location = new Point(14, 83);
      this.label1.Name = "label1";
      this.label1.Size = new Size(77, 17);
      this.label1.TabIndex = 2;
      this.label1.Text = "Username:";
      //
      // label2
      //
      this.label2.AutoSize = true;
      this.label2.Location = new Point(14, 130);
      this.label2.Name = "label2";
      this.label2.Size = new Size(73, 17);
      this.label2.TabIndex = 3;
      this.label2.Text = "Password:";
      //
      // Password
      //
      this.Password.Location = new Point(119, 127);
      this.Password.Name = "Password";
      this.Password.PasswordChar = '*';
      this.Password.Size = new Size(373, 22);
      this.Password.TabIndex = 4;
      this.Password.TextAlign = HorizontalAlignment.Center;
      //
      // LoginPage
      //
      this.AutoScaleDimensions = new SizeF(8F, 16F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.Password);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.Username);
      this.Name = "LoginPage";
      this.Size = new Size(507, 431);
      this.SetActive += new CancelEventHandler(this.LoginPage_SetActive);
      this.WizardNext += new WizardPageEventHandler(this.LoginPage_WizardNext);
      this.Controls.SetChildIndex(this.Banner, 0);
      this.Controls.SetChildIndex(this.Username, 0);
      this.Controls.SetChildIndex(this.label1, 0);
      this.Controls.SetChildIndex(this.label2, 0);
      this.Controls.SetChildIndex(this.Password, 0);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private readonly StartupWizard owner;
    private readonly IUserStorage db;
    private TextBox Username;
    private Label label1;
    private Label label2;
    private TextBox Password;
    private IContainer components = null;
  }
}
