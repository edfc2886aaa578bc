/*
 * Writes drawing notes and templates in the text forms that NoteDeserializer reads back. A
 * template is serialized to XML and then either AES-encrypted with a PBKDF2-derived key (Encrypt)
 * or char-shifted and Base64-encoded (Base64Encode). SerializeXMLTemplate writes that result after
 * RotateBackups has copied the previous file into numbered .xmlbak backups. The larger
 * SerializeXMLDwgNotes overload builds a DwgNoteHeader from its arguments and merges the new notes
 * into the given AllDwgNotes, replacing a matching sheet entry or appending a new one.
 * NoteDeserializer uses the constants here, so changing them leaves existing encrypted files
 * unreadable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace DrawingNotesXML
{
    public static class NoteSerializer
    {
        #region CONSTS

        /// <summary>
        /// Serves both as the AES block size in bits and, divided by 8, as the 16-byte key length.
        /// NoteDeserializer.Decrypt reads the same value.
        /// </summary>
        public const int Keysize = 128;
        /// <summary>
        /// PBKDF2 iteration count. Decrypt must use the same number to derive the key again from a
        /// stored salt.
        /// </summary>
        public const int DerivationIterations = 1000;
        /// <summary>
        /// Pass phrase for template files. SerializeXMLTemplate uses it when writing and
        /// ReadXMLTemplate uses it when reading, so both must see the same text.
        /// </summary>
        internal const string passPhraseTemplate = "TEMPLATE_PASSPHRASE_PLACEHOLDER";

        #endregion

        #region Public Functions

        /// <summary>
        /// Output is Base64 of [16-byte salt][16-byte IV][cipher text], the layout that Decrypt
        /// splits at offsets 16 and 32. Each call draws a fresh random salt and IV, so encrypting
        /// the same template twice gives different strings that both decrypt to the same XML.
        /// </summary>
        public static string Encrypt(Template template, string passPhrase)
        {
            var textValues = "";

            using (var sw = new StringWriter())
            {
                var xmlSerializer = new XmlSerializer(typeof(Template));
                xmlSerializer.Serialize(sw, template);
                textValues = sw.ToString();
            }

            var saltStringBytes = Generate256BitsOfRandomEntropy();
            var ivStringBytes = Generate256BitsOfRandomEntropy();
            var plainTextBytes = Encoding.UTF8.GetBytes(textValues);
            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
            {
                var keyBytes = password.GetBytes(Keysize / 8);
                using (var symmetricKey = new AesCryptoServiceProvider())
                {
                    symmetricKey.BlockSize = Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                // FlushFinalBlock writes the last PKCS7-padded block. Reading
                                // memoryStream before this call would leave the final block out of
                                // the cipher text, and Decrypt would then fail on padding.
                                cryptoStream.FlushFinalBlock();
                                //Create Byte array of Salt + Iv + Cipher Text
                                var cipherTextBytes = (saltStringBytes.Concat(ivStringBytes).ToArray()).Concat(memoryStream.ToArray()).ToArray();

                                memoryStream.Close();
                                cryptoStream.Close();

                                return System.Convert.ToBase64String(cipherTextBytes);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 16 random bytes from the cryptographic generator, used for both salt and IV.
        /// Sixteen bytes match the 128-bit AES block that an IV must fill.
        /// </summary>
        private static byte[] Generate256BitsOfRandomEntropy()
        {
            byte[] randomBytes = new byte[16]; // 16 Bytes will give us 128 bits.
            using (RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider())
            {
                rngCsp.GetBytes(randomBytes);
            }
            return randomBytes;
        }

        /// <summary>
        /// Produces the unencrypted template form: the XML is shifted by +5 per char, then encoded
        /// as UTF-8 and Base64. NoteDeserializer.Base64Decode applies -5 to undo the shift.
        /// </summary>
        public static string Base64Encode(Template template)
        {
            var textValues = "";

            using (var sw = new StringWriter())
            {
                var xmlSerializer = new XmlSerializer(typeof(Template));
                xmlSerializer.Serialize(sw, template);
                textValues = sw.ToString();
            }
            var shiftedText = EncodeASCIIShift(textValues, 5);

            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(shiftedText);
            return Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// The Guid "D" format is five hyphen-separated groups of 8-4-4-4-12 hex digits. Only the
        /// first group is kept, so each ID is 8 lowercase hex characters.
        /// </summary>
        public static string GenerateID()
        {
            Guid g = Guid.NewGuid();
            return g.ToString("D").Split(new string[] { "-" }, StringSplitOptions.None)[0];
        }

        public static string SerializeXMLDwgNotes(AllDwgNotes existingDwgNotes)
        {

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(AllDwgNotes));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops the serializer from adding
                // xmlns:xsi and xmlns:xsd declarations to the root element.
                ns.Add("", "");
                StringWriter stringWriter = new StringWriter();
                xmlSerializer.Serialize(stringWriter, existingDwgNotes, ns);
                return RemoveIllegalXmlChars(stringWriter.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Drops numeric character references that name code points XML does not allow, and leaves
        /// all other text and legal references as they are. Null or empty input is returned as
        /// given.
        /// </summary>
        public static string RemoveIllegalXmlChars(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            // This pattern matches HTML entities that numerically represent characters in the Illegal ranges as 
            // defined in http://www.w3.org/TR/xml/#charsets
            // They can be in a couple of formats, either are acceptable:
            //      - 1 or more hex-digits preceded by "&#x"   (ex: &#xA;, &#x1B;, &#xFFFF;, etc...)
            //      - 1 or more digits preceded by "&#" (ex: &#0;, &#27;, &#129;, etc...)

            string pattern = @"&#(x?[0-9A-Fa-f]+);";

            MatchEvaluator matchEval = new MatchEvaluator(MatchHandler);

            return Regex.Replace(input, pattern, matchEval);
        }

        /// <summary>
        /// Group 1 is the text between "&amp;#" and ";". A leading x or X is parsed as hex and
        /// anything else as decimal. For example, "&amp;#x1B;" gives 27 and is removed, "&amp;#xA;"
        /// gives 10 and is kept, and "&amp;#1F;" fails the decimal parse and is removed. A number
        /// too large for int also fails to parse and is removed.
        /// </summary>
        private static string MatchHandler(Match match)
        {
            string entityValue = match.Groups[1].Value;
            int charCode;
            if (entityValue.StartsWith("x", StringComparison.OrdinalIgnoreCase))
            {
                if (!int.TryParse(entityValue.Substring(1), NumberStyles.HexNumber, null, out charCode))
                    return "";
            }
            else if (!int.TryParse(entityValue, out charCode))
            {
                return "";
            }

            // Allowed values are tab, LF, CR and the ranges 0x20-0xD7FF, 0xE000-0xFFFD and
            // 0x10000-0x10FFFF. Surrogates 0xD800-0xDFFF and 0xFFFE/0xFFFF fall outside these
            // ranges, so their references become empty strings.
            bool isLegal = charCode == 0x9 || charCode == 0xA || charCode == 0xD
                || (charCode >= 0x20 && charCode <= 0xD7FF)
                || (charCode >= 0xE000 && charCode <= 0xFFFD)
                || (charCode >= 0x10000 && charCode <= 0x10FFFF);

            if (!isLegal)
                return "";
            return match.Value;
        }

        /// <summary>
        /// Builds a header for one sheet or annotation view, stores newDwgNotes under it in
        /// existingDwgNotes, and returns the whole set as XML. The object passed in is changed in
        /// place: a matching sheet entry is overwritten, other entries may get new
        /// AnnotationViewIndex values, and a new entry is appended when nothing matches. A null
        /// existingDwgNotes starts a new set.
        /// </summary>
        public static string SerializeXMLDwgNotes(AllDwgNotes existingDwgNotes, int sheetNum, string annViewName, int columnCount, bool continueSequence, string continueFromAnnView, string templatePath, string linkedChildDrawingView, double? rowSpacing = null, Template template = null, DwgCategory[] selectedCategories = null, DwgNote[] newDwgNotes = null, Dictionary<string, int> annViewInfo = null)
        {

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(AllDwgNotes));
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                StringWriter stringWriter = new StringWriter();

                string templateID = "";
                if (template != null)
                {
                    templateID = template.TemplateID;
                }
                var noteHeader = new DwgNoteHeader() { TemplateID = templateID };
                noteHeader.LastKnownTemplatePath = templatePath;
                noteHeader.ChildLinkDrawingView = linkedChildDrawingView;
                // A non-empty annViewName keys the header by view, taking its index from
                // annViewInfo, or leaving it unset if the name is absent. Otherwise the header
                // gets sheetNum as its SheetIndex.
                if (annViewName != "" && annViewName != null)
                {
                    noteHeader.AnnotationViewName = annViewName;
                    foreach (var kvp in annViewInfo ?? new Dictionary<string, int>())
                    {
                        if (kvp.Key == annViewName)
                        {
                            noteHeader.AnnotationViewIndex = kvp.Value;
                            break;
                        }
                    }

                    //need to check to make sure all other sheetnotes are correct
                    if (existingDwgNotes != null && existingDwgNotes.SheetNotes != null)
                    {
                        // Every existing sheet's view index is refreshed from annViewInfo. A sheet
                        // whose view name is not a key gets 0, and so does every sheet when
                        // annViewInfo is null.
                        foreach (var sheetNote in existingDwgNotes.SheetNotes)
                        {
                            bool matchFound = false;
                            if (annViewInfo != null)
                            {
                                foreach (var kvp in annViewInfo)
                                {
                                    if (kvp.Key == sheetNote.NoteHeader.AnnotationViewName)
                                    {
                                        sheetNote.NoteHeader.AnnotationViewIndex = kvp.Value;
                                        matchFound = true;
                                        break;
                                    }
                                }
                            }
                            if (matchFound == false)
                                sheetNote.NoteHeader.AnnotationViewIndex = 0;
                        }
                    }

                }
                else
                {
                    noteHeader.SheetIndex = sheetNum;
                }
                noteHeader.ColumnCount = columnCount;

                if (selectedCategories != null)
                {
                    // A single category goes into the header's CategoryID and CategoryName. Any
                    // other count, including an empty array, is copied entry by entry into
                    // DwgCategories instead.
                    if (selectedCategories.Length == 1)
                    {
                        noteHeader.CategoryID = selectedCategories[0].CategoryID;
                        noteHeader.CategoryName = selectedCategories[0].CategoryName;
                    }
                    else
                    {
                        List<DwgCategory> catList = new List<DwgCategory>();
                        foreach (var category in selectedCategories)
                        {
                            DwgCategory tempCat = new DwgCategory() { CategoryID = category.CategoryID, CategoryName = category.CategoryName, IsPrimary = category.IsPrimary };
                            catList.Add(tempCat);
                        }
                        noteHeader.DwgCategories = catList.ToArray();
                    }
                }

                int maxNoteNum = 0;
                try
                {
                    if (newDwgNotes != null)
                    {
                        // Takes the last new note's NoteNum, drops its final character and parses
                        // the rest, so "12A" gives 12. An empty array, a null NoteNum, non-numeric
                        // text or a value above Int16.MaxValue throws inside this try and leaves
                        // maxNoteNum at 0.
                        string maxNoteNumStr = newDwgNotes[newDwgNotes.Length - 1].NoteNum;
                        maxNoteNum = Convert.ToInt16(maxNoteNumStr.Substring(0, maxNoteNumStr.Length - 1));
                    }
                }
                catch (Exception)
                {
                }

                noteHeader.MaxNoteNum = maxNoteNum;
                noteHeader.ContinueSequence = continueSequence;
                if (!continueSequence)
                    continueFromAnnView = ""; //since it's set to no reset continueFromView to blank
                noteHeader.ContinueFromAnnView = continueFromAnnView;
                bool reverseOrder = false;
                bool showHeaderText = true;
                string headerText = "";
                // Without a template, ReverseOrder is false and showHeaderText stays true, so
                // TableHeaderText is set to an empty string. When a template hides header text,
                // TableHeaderText keeps the header's default.
                if (template != null)
                {
                    reverseOrder = template.NoteSettings.ReverseOrder;
                    showHeaderText = template.NoteSettings.ShowHeaderText;
                    headerText = template.NoteSettings.HeaderText;
                }

                noteHeader.ReverseOrder = reverseOrder;
                if (showHeaderText)
                    noteHeader.TableHeaderText = headerText;
                if (rowSpacing != null)
                    noteHeader.RowSpacing = (double)rowSpacing;
                if (existingDwgNotes == null) //check if dwgnote available
                    existingDwgNotes = new AllDwgNotes();

                // With no sheet list yet, the new header and notes become its only entry, so no
                // matching is needed.
                if (existingDwgNotes.SheetNotes == null) //check if sheetnote list is available
                {
                    existingDwgNotes.SheetNotes = new SheetNotes[1];
                    existingDwgNotes.SheetNotes[0] = new SheetNotes();
                    existingDwgNotes.SheetNotes[0].DwgNote = newDwgNotes;
                    existingDwgNotes.SheetNotes[0].NoteHeader = noteHeader;
                    xmlSerializer.Serialize(stringWriter, existingDwgNotes, ns);
                    return stringWriter.ToString();
                }
                else
                {
                    // The match key depends on sheetNum, not annViewName: a non-zero sheetNum
                    // matches an entry's SheetIndex, and zero matches on AnnotationViewName. The
                    // first matching entry gets its notes and header replaced, and the result is
                    // returned at once.
                    for (int i = 0; i < existingDwgNotes.SheetNotes.Length; i++)
                    {
                        if (existingDwgNotes.SheetNotes != null) //check if sheetindex exists, update 
                            if (sheetNum != 0 && existingDwgNotes.SheetNotes[i].NoteHeader.SheetIndex == sheetNum)
                            {
                                existingDwgNotes.SheetNotes[i].DwgNote = newDwgNotes;
                                existingDwgNotes.SheetNotes[i].NoteHeader = noteHeader;
                                xmlSerializer.Serialize(stringWriter, existingDwgNotes, ns);
                                return stringWriter.ToString();
                            }
                            else if (sheetNum == 0 && existingDwgNotes.SheetNotes[i].NoteHeader.AnnotationViewName == annViewName)
                            {
                                existingDwgNotes.SheetNotes[i].DwgNote = newDwgNotes;
                                existingDwgNotes.SheetNotes[i].NoteHeader = noteHeader;
                                xmlSerializer.Serialize(stringWriter, existingDwgNotes, ns);
                                return stringWriter.ToString();
                            }
                    }
                }

                // add new sheetindex to list
                var newNoteList = existingDwgNotes.SheetNotes.ToList();
                // Reached only when no entry matched. The array is rebuilt through a list with the
                // new entry at the end, because an array cannot grow.
                var tempSheetNote = new SheetNotes();
                tempSheetNote.DwgNote = newDwgNotes;
                tempSheetNote.NoteHeader = noteHeader;
                newNoteList.Add(tempSheetNote);


                existingDwgNotes.SheetNotes = newNoteList.ToArray();
                xmlSerializer.Serialize(stringWriter, existingDwgNotes, ns);

                return stringWriter.ToString();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Backups are rotated before the new text is written over templateFilePath, so the file
        /// being replaced survives as the .xmlbak copy. With encrypt false, the shifted-Base64 form
        /// is written instead; ReadXMLTemplate accepts either form.
        /// </summary>
        public static void SerializeXMLTemplate(Template template, string templateFilePath, bool encrypt = true, bool rotateBackups = true)
        {

            try
            {
                if (rotateBackups)
                    RotateBackups(templateFilePath);
                var encodedString = "";
                if (encrypt == false)
                    encodedString = Base64Encode(template); //disables encryption of template xml
                else
                    encodedString = Encrypt(template, passPhraseTemplate);

                // Write the string to a file.
                StreamWriter streamWriter = new StreamWriter(templateFilePath);
                streamWriter.Write(encodedString);
                streamWriter.Close();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Adds shift to each UTF-16 char. In an unchecked context, the cast back to char keeps the
        /// low 16 bits, so a shift by -n undoes a shift by n. For example, '&lt;' (0x3C) + 5
        /// becomes 'A' (0x41).
        /// </summary>
        public static string EncodeASCIIShift(string value, int shift)
        {
            char[] chars = value.ToCharArray();
            for (int j = 0; j < chars.Length; j++)
            {
                char c = chars[j];
                c = (char)(c + shift);
                chars[j] = c;
            }
            return new string(chars);
        }

        /// <summary>
        /// Keeps up to seven backups. For a path like T.xml, the loop copies T_5.xmlbak to
        /// T_6.xmlbak and so on down to T_1.xmlbak to T_2.xmlbak; then T.xmlbak goes to T_1.xmlbak
        /// and T.xml goes to T.xmlbak.
        /// </summary>
        public static void RotateBackups(string templateFilePath)
        {
            // ~/SDK/Template_FDM.xml
            string sourcePath;
            string destPath;
            string templateExt = Path.GetExtension(templateFilePath); //.xml
            // Removing the extension gives the base that numbered backup names are built from; for
            // example, "Tpl.xml" gives "Tpl".
            string templateNameNoExt = templateFilePath.Replace(templateExt, ""); //~/SDK/Template_FDM

            // Counting down means each numbered file is copied onward before the next step
            // overwrites it. Copying rather than moving leaves the source in place until that
            // overwrite.
            for (int j = 5; j > 0; j--)
            {
                sourcePath = String.Format("{0}_{1}{2}bak", templateNameNoExt, j, templateExt);//~/SDK/Template_FDM_1.xmlbak
                destPath = String.Format("{0}_{1}{2}bak", templateNameNoExt, j + 1, templateExt); //~/SDK/Template_FDM_2.xmlbak
                if (File.Exists(sourcePath) && j < 10)
                    File.Copy(sourcePath, destPath, true);
            }
            // The unnumbered backup becomes number 1 only after the loop has already copied the
            // old number 1 to number 2.
            sourcePath = templateNameNoExt + templateExt + "bak";
            destPath = templateNameNoExt + "_1" + templateExt + "bak";
            if (File.Exists(sourcePath))
                File.Copy(sourcePath, destPath, true);
            // The current file is copied last, once the old unnumbered backup has been preserved
            // as number 1.
            sourcePath = templateFilePath;
            destPath = templateNameNoExt + templateExt + "bak";
            if (File.Exists(sourcePath))
                File.Copy(sourcePath, destPath, true);
        }
    }
}
