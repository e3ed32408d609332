/*
 * Shows a DeploymentLog, through its ToString, in a read-only scrolling box under a fixed error
 * message; OK, also the accept button, closes the dialog with DialogResult.OK.
 */
using System.Windows.Forms;

namespace ClientDeployment.Library
{
    /// <summary>
    /// Mostra o log do erro ocorrido ao aplicar os scripts do banco de dados
    /// </summary>
    public class MessageScriptErrorForm : Form
    {
        public MessageScriptErrorForm(DeploymentLog log)
        {
            InitializeComponent();
            // This is set only after InitializeComponent, which creates LogTextBox.
            LogTextBox.Text = log.ToString();
        }

        #region Windows Form Designer generated code

        private Label MensagemLabel;
        private TextBox LogTextBox;
        private Button OkButton;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.MensagemLabel = new System.Windows.Forms.Label();
            this.LogTextBox = new System.Windows.Forms.TextBox();
            this.OkButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // MensagemLabel
            // 
            this.MensagemLabel.AutoSize = true;
            this.MensagemLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.MensagemLabel.Location = new System.Drawing.Point(12, 9);
            this.MensagemLabel.Name = "MensagemLabel";
            this.MensagemLabel.TabIndex = 0;
            this.MensagemLabel.Text = "Ocorreu um erro ao atualizar o banco de dados. Detalhes:";
            // 
            // LogTextBox
            // 
            this.LogTextBox.Location = new System.Drawing.Point(15, 30);
            this.LogTextBox.Multiline = true;
            this.LogTextBox.Name = "LogTextBox";
            this.LogTextBox.ReadOnly = true;
            this.LogTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.LogTextBox.Size = new System.Drawing.Size(493, 200);
            this.LogTextBox.TabIndex = 1;
            // 
            // OkButton
            // 
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Location = new System.Drawing.Point(436, 238);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(72, 24);
            this.OkButton.TabIndex = 2;
            this.OkButton.Text = "OK";
            // 
            // MessageScriptErrorForm
            // 
            this.AcceptButton = this.OkButton;
            this.ClientSize = new System.Drawing.Size(523, 272);
            this.Controls.Add(this.MensagemLabel);
            this.Controls.Add(this.LogTextBox);
            this.Controls.Add(this.OkButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageScriptErrorForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Erro na atualização";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
