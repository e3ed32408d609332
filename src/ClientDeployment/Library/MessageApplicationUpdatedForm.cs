/*
 * Shows a fixed-size, always-on-top dialog saying the application was updated and will restart;
 * its OK button is also the accept button and closes it with DialogResult.OK.
 */
using System.Windows.Forms;

namespace ClientDeployment.Library
{
    /// <summary>
    /// Avisa que a aplicação foi atualizada e será reiniciada
    /// </summary>
    public class MessageApplicationUpdatedForm : Form
    {
        public MessageApplicationUpdatedForm()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code

        private Label MensagemLabel;
        private Button OkButton;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.MensagemLabel = new System.Windows.Forms.Label();
            this.OkButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // MensagemLabel
            // 
            this.MensagemLabel.AutoSize = true;
            this.MensagemLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MensagemLabel.Location = new System.Drawing.Point(12, 15);
            this.MensagemLabel.Name = "MensagemLabel";
            this.MensagemLabel.TabIndex = 0;
            this.MensagemLabel.Text = "A aplicação foi atualizada e será reiniciada.";
            // 
            // OkButton
            // 
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Location = new System.Drawing.Point(240, 45);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(72, 24);
            this.OkButton.TabIndex = 1;
            this.OkButton.Text = "OK";
            // 
            // MessageApplicationUpdatedForm
            // 
            this.AcceptButton = this.OkButton;
            this.ClientSize = new System.Drawing.Size(324, 80);
            this.Controls.Add(this.MensagemLabel);
            this.Controls.Add(this.OkButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageApplicationUpdatedForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Aplicação atualizada";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
