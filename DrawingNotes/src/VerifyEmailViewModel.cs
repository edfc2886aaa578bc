/*
 * Drives an email verification dialog: the EmailCode command creates a four-digit code, keeps it
 * in a private field and mails it, and the OK command compares the user's entry with that stored
 * code. Bound properties switch the send button off, move focus to the code box and show the
 * no-code button as the flow moves from sending to entry, and a failed send puts them back. Wrong
 * entries are counted, and the count is checked before each comparison. A match sets EmailIsValid
 * and raises OnRequestClose; Cancel raises the same event without setting it.
 */
using System;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace DrawingNotes
{
    public class VerifyEmailViewModel : ViewModelBase
    {
        /// <summary>
        /// Set each time a code is generated, before the send is attempted, and cleared when the
        /// wrong-code limit is reached.
        /// </summary>
        private string _verificationCode;
        /// <summary>
        /// Wrong OK presses since construction or the last limit reset; it is read before any
        /// comparison is made.
        /// </summary>
        private int _countInvalidCodes;
        private string _emailAddress;
        private bool _sendButtonEnabled = true;
        private Visibility _noCodeButtonVisible = Visibility.Hidden;
        private bool _focusVerificationCode;
        private string _userVerificationCode;


        // props 
        public event EventHandler OnRequestClose;
        public ICommand CancelButton { get; }
        public ICommand OKButton { get; }
        /// <summary>
        /// Becomes true only after OK with a matching code, and nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool EmailIsValid { get; private set; }
        public ICommand EmailCode { get; }

        public VerifyEmailViewModel(string defaultEmail)
        {
            _countInvalidCodes = 0;
            this.EmailAddress = defaultEmail;
            CancelButton = new ViewModelCommand(ExecuteCancelButton);
            OKButton = new ViewModelCommand(ExecuteOKButton);
            EmailCode = new ViewModelCommand(ExecuteEmailCode);
        }

        public string EmailAddress
        {
            get { return this._emailAddress; }
            set
            {
                this._emailAddress = value;
                OnPropertyChanged("EmailAddress");
            }
        }

        public bool SendButtonEnabled
        {
            get { return _sendButtonEnabled; }
            set
            {
                _sendButtonEnabled = value;
                OnPropertyChanged("SendButtonEnabled");
            }
        }

        public Visibility NoCodeButtonVisible
        {
            get { return _noCodeButtonVisible; }
            set
            {
                _noCodeButtonVisible = value;
                OnPropertyChanged("NoCodeButtonVisible");
            }
        }

        public bool FocusVerificationCode
        {
            get { return _focusVerificationCode; }
            set
            {
                _focusVerificationCode = value;
                OnPropertyChanged("FocusVerificationCode");
            }
        }
        public string UserVerificationCode
        {
            get { return _userVerificationCode; }
            set
            {
                _userVerificationCode = value;
                OnPropertyChanged("UserVerificationCode");
            }
        }


        private void ExecuteCancelButton(object obj)
        {
            OnRequestClose(this, new EventArgs());
        }
        /// <summary>
        /// Trace: three misses leave the counter at 3, so the fourth press takes the reset branch
        /// without comparing, clears the address and stored code, and sets the counter to 0. Until
        /// a new code is emailed, the empty stored code makes every entry fail.
        /// </summary>
        private void ExecuteOKButton(object obj)
        {
            // don't allow more than 3 wrong codes.
            if (_countInvalidCodes >= 3)
            {
                // reset the UI back to original
                this.EmailAddress = "";
                this._verificationCode = "";
                this._countInvalidCodes = 0;
                
                // show the message 
                StandardMessages.InvalidEmailCodeLimit();
                return;
            }
            // do verification of the code provided.
            if (string.IsNullOrEmpty(this._verificationCode) || this.UserVerificationCode != this._verificationCode)
            {
                // A miss clears the entry box and enables sending again so the user can request a
                // fresh code.
                _countInvalidCodes += 1;
                this.UserVerificationCode = "";
                StandardMessages.InvalidEmailCode();
                this.SendButtonEnabled = true;
                return;
            }
            else
            {
                EmailIsValid = true;
                OnRequestClose(this, new EventArgs());
            }
        }
        /// <summary>
        /// Nothing happens, and no message is shown, unless the address is non-empty and contains
        /// both "@" and "."; that is the only check on its form.
        /// </summary>
        private void ExecuteEmailCode(object obj)
        {
            // generate the code, save it, and email it.
            if (this.EmailAddress != "")
            {
                if (this.EmailAddress.Contains("@") && this.EmailAddress.Contains("."))
                {
                    // Example: NextSecureNumber(1, 9999) yields a value from 1 to 9998, and 7 is
                    // padded to "0007", so the code always has four digits.
                    this._verificationCode = NextSecureNumber(1, 9999).ToString().PadLeft(4, char.Parse("0"));

                    var smtp = new SmtpClient("smtp.gmail.com")
                    {
                        Port = 587,
                        EnableSsl = true
                    };
                    // The UI switches to code entry before sending and is put back if sending
                    // fails.
                    this.SendButtonEnabled = false;
                    this.FocusVerificationCode = true;
                    this.NoCodeButtonVisible = Visibility.Visible;
                    try
                    {
                        // The code travels in the subject line and the body is empty; the stored
                        // code stays set even if this send throws.
                        smtp.Send("noreply@notes-mailer.example", this._emailAddress, $"Versa Note Verification Code: {_verificationCode}", "");
                    }
                    catch (Exception ex)
                    {
                        this.SendButtonEnabled = true;
                        this.FocusVerificationCode = false;
                        this.NoCodeButtonVisible = Visibility.Hidden;
                        // An authentication failure shows its own message; every other send error
                        // shows the error text.
                        if (ex.Message.ToLower().Contains("authentication required"))
                        {
                            StandardMessages.ShowNewVersionCheckError("");
                        }
                        else
                        {
                            MessageBox.Show(ex.Message);
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Draws four bytes from the system cryptographic generator, reads them as an unsigned
        /// 32-bit value and takes it modulo the range width, so the result runs from minValue up to
        /// maxValue - 1 and never equals maxValue. Example: min 1 and max 9999 give value % 9998,
        /// which is 0 to 9997, and adding 1 gives 1 to 9998.
        /// </summary>
        private static int NextSecureNumber(int minValue, int maxValue)
        {
            byte[] bytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            uint value = BitConverter.ToUInt32(bytes, 0);
            return minValue + (int)(value % (uint)(maxValue - minValue));
        }
    }
}
