/*
 * A modal Windows Forms dialog that shows an authorization page in an embedded web browser and can
 * collect a code the user copies from that page. Each constructor builds the controls, then points
 * the browser at the given URL, optionally appending a token as an oauth_token query parameter.
 * The caller may set the display properties before showing the form, and the Load handler applies
 * any non-empty ones. On Authorize the dialog records the browser's current URL, stores the
 * trimmed code when the code box is enabled, and closes with DialogResult.OK.
 */
using System;

namespace EasyOAuth.DesktopConsent
{
    using System.Windows.Forms;

    public class AuthorizeConsentForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        private Button cmdCancel;
        private Button cmdAuthorize;
        private TextBox txtPINCode;
        private Label labelVerifyCodePrompt;
        private Label labelConsentPrompt;
        private Panel panel1;
        private WebBrowser wbConsentBrowser;
        private PictureBox picOAuthLogo;

        /// <summary>
        /// The code box stays enabled, as the designer leaves it, so Authorize then requires a
        /// non-empty code.
        /// </summary>
        public AuthorizeConsentForm(string ConsentUrl)
        {
            InitializeComponent();
            this.wbConsentBrowser.Navigate(ConsentUrl);
        }

        /// <summary>
        /// Passing false disables the code box, so Authorize closes with OK without reading or
        /// storing any code.
        /// </summary>
        public AuthorizeConsentForm(string ConsentUrl , bool VerifyCodeRequired)
        {
            InitializeComponent();
            this.wbConsentBrowser.Navigate(ConsentUrl);
            this.txtPINCode.Enabled = VerifyCodeRequired;
        }

        /// <summary>
        /// The token is joined to the URL as given, for example "/authorize" and "abc" give
        /// "/authorize?oauth_token=abc".
        /// </summary>
        public AuthorizeConsentForm(string ConsentUrl , string Token )
        {
            InitializeComponent();
            this.wbConsentBrowser.Navigate(ConsentUrl + "?oauth_token=" + Token);
        }

        public AuthorizeConsentForm(string ConsentUrl , string Token , bool VerifyCodeRequired)
        {
            InitializeComponent();
            this.wbConsentBrowser.Navigate(ConsentUrl + "?oauth_token=" + Token);
            this.txtPINCode.Enabled = VerifyCodeRequired;
        }

        /// <summary>
        /// The designer container is disposed only on an explicit Dispose call, not during
        /// finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// ControlBox is false, so there is no title-bar close button and the Authorize and Cancel
        /// buttons are the ways to leave the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuthorizeConsentForm));
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdAuthorize = new System.Windows.Forms.Button();
            this.txtPINCode = new System.Windows.Forms.TextBox();
            this.labelVerifyCodePrompt = new System.Windows.Forms.Label();
            this.labelConsentPrompt = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.wbConsentBrowser = new System.Windows.Forms.WebBrowser();
            this.picOAuthLogo = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picOAuthLogo)).BeginInit();
            this.SuspendLayout();
            // cmdCancel
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(716, 529);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(100, 26);
            this.cmdCancel.TabIndex = 18;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // cmdAuthorize
            this.cmdAuthorize.Location = new System.Drawing.Point(610, 529);
            this.cmdAuthorize.Name = "cmdAuthorize";
            this.cmdAuthorize.Size = new System.Drawing.Size(100, 26);
            this.cmdAuthorize.TabIndex = 17;
            this.cmdAuthorize.Text = "Authorize";
            this.cmdAuthorize.UseVisualStyleBackColor = true;
            this.cmdAuthorize.Click += new System.EventHandler(this.cmdAuthorize_Click);
            // txtPINCode
            this.txtPINCode.Font = new System.Drawing.Font("Consolas", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPINCode.Location = new System.Drawing.Point(316, 531);
            this.txtPINCode.Name = "txtPINCode";
            this.txtPINCode.Size = new System.Drawing.Size(288, 22);
            this.txtPINCode.TabIndex = 16;
            // labelVerifyCodePrompt
            this.labelVerifyCodePrompt.Location = new System.Drawing.Point(58, 534);
            this.labelVerifyCodePrompt.Name = "labelVerifyCodePrompt";
            this.labelVerifyCodePrompt.Size = new System.Drawing.Size(252, 21);
            this.labelVerifyCodePrompt.TabIndex = 15;
            this.labelVerifyCodePrompt.Text = "Authorization Code:";
            this.labelVerifyCodePrompt.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // labelConsentPrompt
            this.labelConsentPrompt.Location = new System.Drawing.Point(97, 22);
            this.labelConsentPrompt.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelConsentPrompt.Name = "labelConsentPrompt";
            this.labelConsentPrompt.Size = new System.Drawing.Size(719, 66);
            this.labelConsentPrompt.TabIndex = 14;
            this.labelConsentPrompt.Text = "Please signin and authorize application to access specified Authorization Service" +
                " , Authorization Service will provide an verify code, " +
                "please input Verify code at below field to authorize access.";
            this.labelConsentPrompt.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // panel1
            this.panel1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.wbConsentBrowser);
            this.panel1.Location = new System.Drawing.Point(24, 96);
            this.panel1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(794, 425);
            this.panel1.TabIndex = 13;
            // wbConsentBrowser
            this.wbConsentBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wbConsentBrowser.Location = new System.Drawing.Point(0, 0);
            this.wbConsentBrowser.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.wbConsentBrowser.MinimumSize = new System.Drawing.Size(30, 35);
            this.wbConsentBrowser.Name = "wbConsentBrowser";
            this.wbConsentBrowser.Size = new System.Drawing.Size(790, 421);
            this.wbConsentBrowser.TabIndex = 0;
            // picOAuthLogo
            this.picOAuthLogo.BackColor = System.Drawing.SystemColors.ControlLight;
            this.picOAuthLogo.Image = ((System.Drawing.Image)(resources.GetObject("picOAuthLogo.Image")));
            this.picOAuthLogo.Location = new System.Drawing.Point(26, 22);
            this.picOAuthLogo.Name = "picOAuthLogo";
            this.picOAuthLogo.Size = new System.Drawing.Size(64, 66);
            this.picOAuthLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picOAuthLogo.TabIndex = 19;
            this.picOAuthLogo.TabStop = false;
            // AuthorizeConsentForm
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(844, 570);
            this.ControlBox = false;
            this.Controls.Add(this.picOAuthLogo);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdAuthorize);
            this.Controls.Add(this.txtPINCode);
            this.Controls.Add(this.labelVerifyCodePrompt);
            this.Controls.Add(this.labelConsentPrompt);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "AuthorizeConsentForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Authorization Request";
            this.Load += new System.EventHandler(this.UserConsentDialog_Load);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picOAuthLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Page properties 

        /// <summary>
        /// Set only when Authorize succeeds with the code box enabled, so it stays unchanged after
        /// Cancel or a code-free authorization.
        /// </summary>
        private string _AuthorizationToken;

        public string AuthorizationToken
        {
            get { return _AuthorizationToken; }
            set { _AuthorizationToken = value; }
        }

        /// <summary>
        /// Also assigned by Authorize when the browser has a URL, overwriting any value the caller
        /// set.
        /// </summary>
        private string _FinalBrowserUrl;

        public string FinalBrowserUrl
        {
            get { return _FinalBrowserUrl; }
            set { _FinalBrowserUrl = value; }
        }

        /// <summary>
        /// These display strings are read only in the Load handler, so changes made after the form
        /// has loaded are not shown.
        /// </summary>
        private string displayConsentPrompt;

        public string DisplayConsentPrompt
        {
            get { return displayConsentPrompt; }
            set { displayConsentPrompt = value; }
        }

        private string displayVerifyCodePrompt;

        public string DisplayVerifyCodePrompt
        {
            get { return displayVerifyCodePrompt; }
            set { displayVerifyCodePrompt = value; }
        }

        private string displayConsentTitle;

        public string DisplayConsentTitle
        {
            get { return displayConsentTitle; }
            set { displayConsentTitle = value; }
        }

        private string doAuthorizationCommandTitle;

        public string DoAuthorizationCommandTitle
        {
            get { return doAuthorizationCommandTitle; }
            set { doAuthorizationCommandTitle = value; }
        }

        private string doCancelCommandTitle;

        public string DoCancelCommandTitle
        {
            get { return doCancelCommandTitle; }
            set { doCancelCommandTitle = value; }
        }

        /// <summary>
        /// Shown in the message box when Authorize finds an empty code, with a built-in text used
        /// if this is null or empty.
        /// </summary>
        private string verifyFailedPrompt;

        public string VerifyFailedPrompt
        {
            get { return verifyFailedPrompt; }
            set { verifyFailedPrompt = value; }
        }

        /// <summary>
        /// Each override is applied on its own, and a null or empty value keeps the designer text.
        /// </summary>
        private void UserConsentDialog_Load(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this.DisplayConsentTitle))
                this.Text = this.DisplayConsentTitle;
            if (!string.IsNullOrEmpty(this.DisplayConsentPrompt))
                labelConsentPrompt.Text = this.DisplayConsentPrompt;
            if (!string.IsNullOrEmpty(this.DisplayVerifyCodePrompt))
                labelVerifyCodePrompt.Text = this.DisplayVerifyCodePrompt;
            if (!string.IsNullOrEmpty(this.DoAuthorizationCommandTitle))
                cmdAuthorize.Text = this.DoAuthorizationCommandTitle;
            if (!string.IsNullOrEmpty(this.DoCancelCommandTitle))
                cmdCancel.Text = this.DoCancelCommandTitle;
            this.Focus();
        }

        #endregion

        #region Page Events

        private void cmdAuthorize_Click(object sender, EventArgs e)
        {
            // Recorded before the PIN check, so it is set even when an empty PIN keeps the dialog
            // open. Url is null while no page has loaded; FinalBrowserUrl then keeps what was set.
            if (this.wbConsentBrowser.Url != null)
                this.FinalBrowserUrl = this.wbConsentBrowser.Url.ToString();
            // The enabled state, set by the constructors taking VerifyCodeRequired, decides
            // whether a code is demanded.
            if (this.txtPINCode.Enabled)
            {
                // A PIN of only spaces counts as empty.
                if (this.txtPINCode.Text.Trim().Length == 0)
                {
                    // The dialog stays open after this message so the user can enter the code and
                    // press Authorize again.
                    MessageBox.Show(string.IsNullOrEmpty(this.VerifyFailedPrompt) ? "Please provide PIN code shown on Twitter Authorization Page."
                        : this.VerifyFailedPrompt,
                       string.IsNullOrEmpty(this.DisplayConsentTitle)? "Authorization Request" : this.DisplayConsentTitle,
                       MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                else
                {
                    // Trimming stores " 1234 " as "1234".
                    this.AuthorizationToken = this.txtPINCode.Text.Trim();
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }
            else
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// The Cancel button's DialogResult gives the dialog a Cancel result; AuthorizationToken is
        /// left as it was.
        /// </summary>
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion




    }
}
