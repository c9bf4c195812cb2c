/*
 * A user control that packs one chosen file into a ZIP archive in the temp folder, then encrypts
 * that archive with a chosen public key file into the path picked in the save dialog. The two
 * picker buttons set _dataSet and _publicKeySet and call ValidDialogs, which enables the encrypt
 * button only once both dialogs have returned OK. On the encrypt click, nothing is written unless
 * the key file name contains the text of txtIdPostepowanoa, compared case-insensitively, and the
 * temporary archive is removed afterwards.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using PGPSnippet.PGPEncryption; // PgpEncrypt

namespace miniPortalSzyfrowanie
{
    public class ucWykonawca : UserControl
    {
        /// <summary>
        /// Both flags are set only after an OK and never cleared, so a later cancelled dialog
        /// leaves them true.
        /// </summary>
        private bool _publicKeySet;
        private bool _dataSet;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblSciezkaPlikuZaszyfrowania;
        private System.Windows.Forms.Button btnWybierzPlik;
        private System.Windows.Forms.Button btnWybierzKlucz;
        private System.Windows.Forms.Label lblSciezkaKluczaPublicznego;
        private System.Windows.Forms.Button btnSzyfruj;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.OpenFileDialog ofdPlikSzyfrowanie;
        private System.Windows.Forms.OpenFileDialog ofdKluczPub;
        private System.Windows.Forms.SaveFileDialog saveDataFileDialog;
        private System.Windows.Forms.FolderBrowserDialog folderBrowseDlg;
        private System.Windows.Forms.MaskedTextBox txtIdPostepowanoa;
        private System.Windows.Forms.Label label2;

        public ucWykonawca()
        {
            InitializeComponent();
        }

        private void btnWybierzPlik_Click(object sender, EventArgs e)
        {
            if (ofdPlikSzyfrowanie.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _dataSet = true;
                lblSciezkaPlikuZaszyfrowania.Text = ofdPlikSzyfrowanie.FileName;
            }
            // Runs after a cancel too, so the button state is always recomputed from the flags.
            ValidDialogs();
        }

        private void btnWybierzKlucz_Click(object sender, EventArgs e)
        {
            if (ofdKluczPub.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _publicKeySet = true;
                lblSciezkaKluczaPublicznego.Text = ofdKluczPub.FileName;
            }
            ValidDialogs();
        }

        private void ValidDialogs()
        {
            btnSzyfruj.Enabled = (_publicKeySet && _dataSet);
        }

        private void btnSzyfruj_Click(object sender, EventArgs e)
        {
            // SafeFileName is the name without its folder; for example, a key file named ABC.asc
            // matches the identifier abc because both sides are lowercased.
            if (ofdKluczPub.SafeFileName.ToLower().Contains(txtIdPostepowanoa.Text.ToLower()))
            {
                if (saveDataFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The last path segment is the bare file name, so the temporary archive takes
                    // the same name as the chosen output file.
                    String[] arrPath = saveDataFileDialog.FileName.Split(Path.DirectorySeparatorChar);
                    String pathPlikZip = arrPath[arrPath.Length - 1];

                    // A leftover file of that name is removed first, because ZipArchiveMode.Create
                    // must create a new file.
                    if (File.Exists(Path.GetTempPath() + @"\" + pathPlikZip))
                    {
                        File.Delete(Path.GetTempPath() + @"\" + pathPlikZip);
                    }

                    using (ZipArchive archive = ZipFile.Open(Path.GetTempPath() + @"\" + pathPlikZip, ZipArchiveMode.Create))
                    {
                        // The entry is named after the source file name alone, so the archive
                        // holds that one entry with no folders.
                        archive.CreateEntryFromFile(ofdPlikSzyfrowanie.FileName, ofdPlikSzyfrowanie.SafeFileName);
                    }

                    try
                    {
                        // The encrypted output goes to the save-dialog path, and the temporary
                        // archive is the input.
                        PgpEncrypt.EncryptFile(saveDataFileDialog.FileName, Path.GetTempPath() + @"\" + pathPlikZip, ofdKluczPub.FileName, true, true);
                    }
                    finally
                    {
                        // The plain archive goes even when encryption throws.
                        if (File.Exists(Path.GetTempPath() + @"\" + pathPlikZip))
                        {
                            File.Delete(Path.GetTempPath() + @"\" + pathPlikZip);
                        }
                    }

                    // This is reached only if EncryptFile returns without throwing.
                    MessageBox.Show("Plik zaszyfrowany poprawnie.");
                }
            }
            else
            {
                MessageBox.Show("Nazwa pliku klucza publicznego nie zawiera podenego identyfikatora postępowania");
            }
        }

        private void ucWykonawca_Load(object sender, EventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The encrypt button starts disabled, the key dialog lists only .asc files, and the save
        /// dialog defaults to .zip.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblSciezkaPlikuZaszyfrowania = new System.Windows.Forms.Label();
            this.btnWybierzPlik = new System.Windows.Forms.Button();
            this.btnWybierzKlucz = new System.Windows.Forms.Button();
            this.lblSciezkaKluczaPublicznego = new System.Windows.Forms.Label();
            this.btnSzyfruj = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.ofdPlikSzyfrowanie = new System.Windows.Forms.OpenFileDialog();
            this.ofdKluczPub = new System.Windows.Forms.OpenFileDialog();
            this.saveDataFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.folderBrowseDlg = new System.Windows.Forms.FolderBrowserDialog();
            this.txtIdPostepowanoa = new System.Windows.Forms.MaskedTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblSciezkaPlikuZaszyfrowania
            // 
            this.lblSciezkaPlikuZaszyfrowania.AutoSize = true;
            this.lblSciezkaPlikuZaszyfrowania.ForeColor = System.Drawing.Color.FromArgb(247, 194, 0);
            this.lblSciezkaPlikuZaszyfrowania.Location = new System.Drawing.Point(224, 178);
            this.lblSciezkaPlikuZaszyfrowania.Name = "lblSciezkaPlikuZaszyfrowania";
            this.lblSciezkaPlikuZaszyfrowania.Size = new System.Drawing.Size(0, 17);
            this.lblSciezkaPlikuZaszyfrowania.TabIndex = 1;
            // 
            // btnWybierzPlik
            // 
            this.btnWybierzPlik.Location = new System.Drawing.Point(51, 151);
            this.btnWybierzPlik.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnWybierzPlik.Name = "btnWybierzPlik";
            this.btnWybierzPlik.Size = new System.Drawing.Size(147, 70);
            this.btnWybierzPlik.TabIndex = 2;
            this.btnWybierzPlik.Text = "Wybierz plik do zaszyfrowania";
            this.btnWybierzPlik.UseVisualStyleBackColor = true;
            this.btnWybierzPlik.Click += new System.EventHandler(this.btnWybierzPlik_Click);
            // 
            // btnWybierzKlucz
            // 
            this.btnWybierzKlucz.Location = new System.Drawing.Point(51, 249);
            this.btnWybierzKlucz.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnWybierzKlucz.Name = "btnWybierzKlucz";
            this.btnWybierzKlucz.Size = new System.Drawing.Size(147, 63);
            this.btnWybierzKlucz.TabIndex = 3;
            this.btnWybierzKlucz.Text = "Wybierz klucz publiczny";
            this.btnWybierzKlucz.UseVisualStyleBackColor = true;
            this.btnWybierzKlucz.Click += new System.EventHandler(this.btnWybierzKlucz_Click);
            // 
            // lblSciezkaKluczaPublicznego
            // 
            this.lblSciezkaKluczaPublicznego.AutoSize = true;
            this.lblSciezkaKluczaPublicznego.ForeColor = System.Drawing.Color.FromArgb(247, 194, 0);
            this.lblSciezkaKluczaPublicznego.Location = new System.Drawing.Point(224, 272);
            this.lblSciezkaKluczaPublicznego.Name = "lblSciezkaKluczaPublicznego";
            this.lblSciezkaKluczaPublicznego.Size = new System.Drawing.Size(0, 17);
            this.lblSciezkaKluczaPublicznego.TabIndex = 4;
            // 
            // btnSzyfruj
            // 
            this.btnSzyfruj.BackColor = System.Drawing.Color.FromArgb(247, 195, 0);
            this.btnSzyfruj.Enabled = false;
            this.btnSzyfruj.Font = new System.Drawing.Font("Segoe UI", 10.2F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 238);
            this.btnSzyfruj.Location = new System.Drawing.Point(776, 337);
            this.btnSzyfruj.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnSzyfruj.Name = "btnSzyfruj";
            this.btnSzyfruj.Size = new System.Drawing.Size(207, 48);
            this.btnSzyfruj.TabIndex = 5;
            this.btnSzyfruj.Text = "Szyfruj";
            this.btnSzyfruj.UseVisualStyleBackColor = false;
            this.btnSzyfruj.Click += new System.EventHandler(this.btnSzyfruj_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1035, 70);
            this.panel1.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 238);
            this.label1.ForeColor = System.Drawing.Color.FromArgb(247, 194, 0);
            this.label1.Location = new System.Drawing.Point(435, 25);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(181, 25);
            this.label1.TabIndex = 1;
            this.label1.Text = "Szyfrowanie oferty";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ofdKluczPub
            // 
            this.ofdKluczPub.Filter = "Pliki kluczy|*.asc";
            // 
            // saveDataFileDialog
            // 
            this.saveDataFileDialog.DefaultExt = "zip";
            this.saveDataFileDialog.Filter = "Pliki archiwum ZIP|*.zip";
            this.saveDataFileDialog.Title = "Lokalizacja i nazwa pliku z ofertą";
            // 
            // folderBrowseDlg
            // 
            this.folderBrowseDlg.Description = "Wskaż folder gdzie będzie umieszczony zaszyfrowany plik";
            // 
            // txtIdPostepowanoa
            // 
            this.txtIdPostepowanoa.Location = new System.Drawing.Point(60, 102);
            this.txtIdPostepowanoa.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtIdPostepowanoa.Mask = "CCCCCCCC-CCCC-CCCC-CCCC-CCCCCCCCCCCC";
            this.txtIdPostepowanoa.Name = "txtIdPostepowanoa";
            this.txtIdPostepowanoa.Size = new System.Drawing.Size(345, 22);
            this.txtIdPostepowanoa.TabIndex = 17;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.FromArgb(247, 194, 0);
            this.label2.Location = new System.Drawing.Point(57, 82);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(176, 17);
            this.label2.TabIndex = 16;
            this.label2.Text = "Identyfikator postępowania";
            // 
            // ucWykonawca
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtIdPostepowanoa);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnSzyfruj);
            this.Controls.Add(this.lblSciezkaKluczaPublicznego);
            this.Controls.Add(this.btnWybierzKlucz);
            this.Controls.Add(this.btnWybierzPlik);
            this.Controls.Add(this.lblSciezkaPlikuZaszyfrowania);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "ucWykonawca";
            this.Size = new System.Drawing.Size(1035, 404);
            this.Load += new System.EventHandler(this.ucWykonawca_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
