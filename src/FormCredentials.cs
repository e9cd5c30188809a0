/*
 * Builds a fixed-size, centred dialog in code, with a prompt label, a user-name box and a masked
 * password box. OK and Cancel carry DialogResult values, so when the form is shown modally either
 * button closes it and tells the caller which one was pressed. Prompt, UserName and Password read
 * and write the controls' text directly. Values set before showing therefore appear as defaults,
 * and values read after closing are what was typed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Belveza.ECM.Migration.DocuwareLibrary
{
    /// <summary>
    /// Asks for a user name and a password under a prompt; OK and Cancel close it.
    /// </summary>
    public class FormCredentials : Form
    {
        private Label m_labelPrompt = new Label();
        private TextBox m_textUserName = new TextBox();
        private TextBox m_textPassword = new TextBox();
        private Button m_buttonOK = new Button();
        private Button m_buttonCancel = new Button();

        public FormCredentials()
        {
            this.Text = "Credentials";
            // A fixed dialog border, together with the disabled maximize and minimize boxes, keeps
            // the hand-placed layout from being resized.
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ClientSize = new Size(320, 150);
            m_labelPrompt.SetBounds(12, 12, 296, 30);
            Label labelUserName = new Label();
            labelUserName.Text = "User name:";
            labelUserName.SetBounds(12, 50, 80, 20);
            m_textUserName.SetBounds(100, 48, 208, 20);
            Label labelPassword = new Label();
            labelPassword.Text = "Password:";
            labelPassword.SetBounds(12, 80, 80, 20);
            m_textPassword.SetBounds(100, 78, 208, 20);
            // The typed characters are shown as the system's password character.
            m_textPassword.UseSystemPasswordChar = true;
            m_buttonOK.Text = "OK";
            // A button with a DialogResult closes a modal form with that result when clicked, so
            // no Click handler is needed.
            m_buttonOK.DialogResult = DialogResult.OK;
            m_buttonOK.SetBounds(152, 114, 75, 25);
            m_buttonCancel.Text = "Cancel";
            m_buttonCancel.DialogResult = DialogResult.Cancel;
            m_buttonCancel.SetBounds(233, 114, 75, 25);
            // Enter presses OK and Escape presses Cancel.
            this.AcceptButton = m_buttonOK;
            this.CancelButton = m_buttonCancel;
            // Both caption labels are local variables, so only the controls kept in fields are
            // reachable through the properties.
            this.Controls.AddRange(new Control[] { m_labelPrompt, labelUserName, m_textUserName, labelPassword, m_textPassword, m_buttonOK, m_buttonCancel });
        }

        public String Prompt
        {
            get { return m_labelPrompt.Text; }
            set { m_labelPrompt.Text = value; }
        }
        public String UserName
        {
            get { return m_textUserName.Text; }
            set { m_textUserName.Text = value; }
        }
        public String Password
        {
            get { return m_textPassword.Text; }
            set { m_textPassword.Text = value; }
        }
    }
}
