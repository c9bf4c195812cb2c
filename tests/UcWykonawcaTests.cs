/*
 * Tests ucWykonawca end to end by clicking its buttons on a shown form while a timer answers every
 * dialog the handlers open. Press queues the file name that the next file dialog should receive
 * and then clicks. On each tick, AnswerDialogs either fills in that name or confirms a message
 * box, and records which kind of dialog it was in _dialogs, so a test can assert the exact
 * sequence. Each test works in its own temporary folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Xunit;

namespace miniPortalSzyfrowanie.Tests
{
    /// <summary>
    /// Drives a real ucWykonawca on a shown form and answers the dialogs that its handlers open.
    /// </summary>
    public class UcWykonawcaTests : IDisposable
    {
        /// <summary>
        /// The first test puts this identifier, upper-cased, in the key file name; the second puts
        /// it only in a folder name.
        /// </summary>
        private const string Id = "3f2a9c1e-7b4d-4e8a-9c21-5d6e7f8a9b0c";

        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        private readonly Form _form = new Form();
        private readonly ucWykonawca _control = new ucWykonawca { Dock = DockStyle.Fill };
        /// <summary>
        /// A modal dialog runs its own message loop and ticks keep arriving there, so dialogs
        /// opened inside PerformClick still get answered instead of blocking the test.
        /// </summary>
        private readonly Timer _timer = new Timer { Interval = 100 };
        private readonly Queue<string> _fileNames = new Queue<string>();
        /// <summary>
        /// HashSet.Add returns false for a form it already holds, so a dialog still open on a later
        /// tick is neither clicked nor recorded again.
        /// </summary>
        private readonly HashSet<Form> _answered = new HashSet<Form>();
        private readonly List<string> _dialogs = new List<string>();

        public UcWykonawcaTests()
        {
            _form.ClientSize = _control.Size;
            _form.Controls.Add(_control);
            _form.Show();
            _timer.Tick += AnswerDialogs;
            _timer.Start();
        }

        [Fact]
        public void EncryptsTheZippedOfferToTheProcedureKey()
        {
            byte[] offer = Guid.NewGuid().ToByteArray();
            string offerPath = Path.Combine(_dir, "oferta.pdf");
            File.WriteAllBytes(offerPath, offer);
            string keyPath = Path.Combine(_dir, "klucz_" + Id.ToUpper() + ".asc");
            File.Copy(TestFile("klucz_pub.asc"), keyPath);
            string output = Path.Combine(_dir, Guid.NewGuid() + ".zip");

            _control.Controls["txtIdPostepowanoa"].Text = Id;
            Press("btnWybierzPlik", offerPath);
            // With only the offer chosen, encryption is still disabled; choosing the key enables
            // it.
            Assert.False(_control.Controls["btnSzyfruj"].Enabled);
            Press("btnWybierzKlucz", keyPath);
            Assert.True(_control.Controls["btnSzyfruj"].Enabled);
            Press("btnSzyfruj", output);

            // The three file dialogs are for the offer, the key and the output, followed by one
            // message box.
            Assert.Equal(new[] { "file", "file", "file", "message" }, _dialogs);
            Assert.StartsWith("-----BEGIN PGP MESSAGE-----", File.ReadAllText(output));
            using (var zip = new ZipArchive(new MemoryStream(Decrypt(output))))
            {
                ZipArchiveEntry entry = Assert.Single(zip.Entries);
                Assert.Equal("oferta.pdf", entry.FullName);
                var content = new MemoryStream();
                entry.Open().CopyTo(content);
                Assert.Equal(offer, content.ToArray());
            }
            // Nothing whose name ends with the output's file name may remain in the system temp
            // folder.
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "*" + Path.GetFileName(output)));
        }

        [Fact]
        public void RefusesAKeyOfAnotherProcedureKeptInAFolderNamedAfterTheIdentifier()
        {
            string offerPath = Path.Combine(_dir, "oferta.pdf");
            File.WriteAllText(offerPath, "oferta");
            // The key file's own name holds a new GUID, so the identifier appears only in the
            // folder path.
            string keyPath = Path.Combine(Directory.CreateDirectory(Path.Combine(_dir, Id)).FullName, "klucz_" + Guid.NewGuid() + ".asc");
            File.Copy(TestFile("klucz_pub.asc"), keyPath);

            _control.Controls["txtIdPostepowanoa"].Text = Id;
            Press("btnWybierzPlik", offerPath);
            Press("btnWybierzKlucz", keyPath);
            Press("btnSzyfruj", Path.Combine(_dir, "oferta.zip"));

            // Only the offer and key dialogs open, then one message, so the name queued for the
            // third press is never dequeued.
            Assert.Equal(new[] { "file", "file", "message" }, _dialogs);
            // Only the offer and the copied key exist under the test folder, so no output was
            // written.
            Assert.Equal(2, Directory.GetFiles(_dir, "*", SearchOption.AllDirectories).Length);
        }

        public void Dispose()
        {
            _timer.Dispose();
            _form.Dispose();
            // The deletion is recursive so that the identifier subfolder made by the second test
            // goes too.
            Directory.Delete(_dir, true);
        }

        private static string TestFile(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        // Clicks the control's button; a file dialog it opens is answered with fileName.
        private void Press(string button, string fileName)
        {
            // This must be queued before the click, because PerformClick does not return until the
            // dialog closes, and AnswerDialogs dequeues during that wait.
            _fileNames.Enqueue(fileName);
            ((Button)_control.Controls[button]).PerformClick();
        }

        // Under Mono each dialog is a form: a file dialog gets the next name, a message box its OK.
        private void AnswerDialogs(object sender, EventArgs e)
        {
            // ToList takes a snapshot, because clicking a dialog's button closes it and changes
            // Application.OpenForms.
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != _form && f.Visible && _answered.Add(f)).ToList())
            {
                List<Control> controls = Descendants(dialog).ToList();
                // A file dialog is recognised by its editable name combo box; a message box has
                // none.
                ComboBox name = controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                if (name != null)
                {
                    name.Text = _fileNames.Dequeue();
                }
                _dialogs.Add(name != null ? "file" : "message");
                // First throws if the dialog has none of these buttons, which fails the test
                // instead of leaving it hanging.
                controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save" || b.Text == "OK").PerformClick();
            }
        }

        private static IEnumerable<Control> Descendants(Control parent)
        {
            // Flattens the tree depth first, listing each control before its children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        // Decrypts an armored message with the test's secret key, checking its integrity packet.
        private static byte[] Decrypt(string file)
        {
            using (Stream input = PgpUtilities.GetDecoderStream(File.OpenRead(file)))
            using (Stream keys = PgpUtilities.GetDecoderStream(File.OpenRead(TestFile("klucz_sec.asc"))))
            {
                var encrypted = (PgpEncryptedDataList)new PgpObjectFactory(input).NextPgpObject();
                PgpPublicKeyEncryptedData data = encrypted.GetEncryptedDataObjects().Cast<PgpPublicKeyEncryptedData>().Single();
                // The secret key is looked up by the key ID the encrypted packet names.
                PgpPrivateKey key = new PgpSecretKeyRingBundle(keys).GetSecretKey(data.KeyId).ExtractPrivateKey(new char[0]);
                var literal = (PgpLiteralData)new PgpObjectFactory(data.GetDataStream(key)).NextPgpObject();
                var plain = new MemoryStream();
                literal.GetInputStream().CopyTo(plain);
                // Verify runs only after the literal data has been read to its end, because the
                // integrity check covers the whole decrypted stream.
                Assert.True(data.IsIntegrityProtected() && data.Verify());
                return plain.ToArray();
            }
        }
    }
}
