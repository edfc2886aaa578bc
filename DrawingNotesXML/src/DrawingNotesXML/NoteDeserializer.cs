/*
 * Reads drawing-note and template data back from the strings and files that NoteSerializer writes.
 * DeSerializeXMLDrawingNotes turns an AllDwgNotes XML string into objects. The two segment helpers
 * choose which TextSegments of a note apply, based on its NoteType string. ReadXMLTemplate loads a
 * template file: it first tries the shifted-Base64 form through Base64Decode, and if that yields
 * no Template it tries the AES form through Decrypt. Decrypt depends on NoteSerializer's Keysize,
 * DerivationIterations and template pass phrase, so both classes must keep those values and the
 * salt/IV/cipher layout in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace DrawingNotesXML
{
    public static class NoteDeserializer
    {
        #region Public Functions

        /// <summary>
        /// Reverses NoteSerializer.Encrypt. It splits the Base64 payload into salt, IV and cipher
        /// text by fixed offsets, derives the key again with PBKDF2 from the pass phrase and stored
        /// salt, and reads the AES-CBC output back as UTF-8 text. Input that is not valid Base64
        /// makes Convert.FromBase64String throw a FormatException before any decryption starts.
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase)
        {
            // Get the complete stream of bytes that represent:
            // [16 bytes of Salt] + [16 bytes of IV] + [n bytes of CipherText]
            var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);
            // Get the saltbytes by extracting the first 16 bytes from the supplied cipherText bytes.
            var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(16).ToArray();
            // Get the IV bytes by extracting the next 16 bytes from the supplied cipherText bytes.
            var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(16).Take(16).ToArray();
            // Get the actual cipher text bytes by removing the first 32 bytes from the cipherText string.
            var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip(16 * 2).Take(cipherTextBytesWithSaltAndIv.Length - (16 * 2)).ToArray();

            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, NoteSerializer.DerivationIterations))
            {
                // Keysize / 8 = 128 / 8 = 16 key bytes, so this is AES-128. The salt, iteration
                // count and key length must equal those used in Encrypt, or the derived key
                // differs and the decrypted bytes are wrong.
                var keyBytes = password.GetBytes(NoteSerializer.Keysize / 8);
                using (var symmetricKey = new AesCryptoServiceProvider())
                {
                    symmetricKey.BlockSize = NoteSerializer.Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream(cipherTextBytes))
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                using (var streamReader = new StreamReader(cryptoStream, Encoding.UTF8))
                                {
                                    // Reading through the CryptoStream decrypts as it goes and
                                    // strips the PKCS7 padding at the end, so the returned string
                                    // is exactly the serialized XML text.
                                    var decryptedXml = streamReader.ReadToEnd();
                                    return decryptedXml;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undoes NoteSerializer.Base64Encode in three steps: Base64 to bytes, bytes to UTF-8 text,
        /// then a -5 shift on each char to cancel the +5. Null or empty input gives an empty
        /// string. If any step throws, the input is returned unchanged; ReadXMLTemplate then fails
        /// to deserialize it and falls back to Decrypt.
        /// </summary>
        private static string Base64Decode(string content)
        {
            try
            {
                if (content != "" && content != null)
                {
                    var base64EncodedBytes = Convert.FromBase64String(content);
                    string decoded = NoteSerializer.EncodeASCIIShift(System.Text.Encoding.UTF8.GetString(base64EncodedBytes), -5);

                    return decoded;
                }
            }
            catch (Exception)
            {
                return content;
            }
            return "";
        }

        public static AllDwgNotes DeSerializeXMLDrawingNotes(string xmlDwgNotes)
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(AllDwgNotes));
                StringReader stringReader = new StringReader(xmlDwgNotes);
                var dwgNotes = (AllDwgNotes)xmlSerializer.Deserialize(stringReader);
                // A sheet stored with no notes has no DwgNote element; it reads back with none.
                foreach (var sheetNotes in dwgNotes.SheetNotes ?? new SheetNotes[0])
                    sheetNotes.DwgNote = sheetNotes.DwgNote ?? new DwgNote[0];
                // Only each sheet's DwgNote is filled with an empty array. SheetNotes itself stays
                // null when the XML holds no sheets.
                return dwgNotes;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Custom and GTol notes yield only their first segment, Standard notes yield all of them,
        /// and any other NoteType yields an empty list. The test compares enum names as
        /// case-sensitive strings. A Custom or GTol note with no segments throws, and the catch
        /// passes that exception on.
        /// </summary>
        public static List<TextSegment> GetTextSegmentListFromNote(Note note)
        {
            List<TextSegment> listSegments = new List<TextSegment>();
            try
            {
                if (note.NoteType == NoteTypes_e.Custom.ToString() || note.NoteType == NoteTypes_e.GTol.ToString())
                {
                    listSegments.Add(note.TextSegment[0]);
                }
                else if (note.NoteType == NoteTypes_e.Standard.ToString())
                {
                    foreach (var segment in note.TextSegment)
                    {
                        listSegments.Add(segment);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return listSegments;
        }

        /// <summary>
        /// Makes the same choice as GetTextSegmentListFromNote, except that a Standard segment is
        /// kept only if it has a SegmentValue or is marked Optional. For example, a non-optional
        /// segment with a null value is dropped, but an optional one with a null value stays.
        /// </summary>
        public static List<TextSegment> GetTextSegmentListFromDwgNote(DwgNote note)
        {
            List<TextSegment> listSegments = new List<TextSegment>();
            try
            {
                if (note.NoteType == NoteTypes_e.Custom.ToString() || note.NoteType == NoteTypes_e.GTol.ToString())
                {
                    listSegments.Add(note.TextSegment[0]);
                }
                else if (note.NoteType == NoteTypes_e.Standard.ToString())
                {
                    foreach (var segment in note.TextSegment)
                    {
                        if (segment.SegmentValue != null || segment.Optional)
                            listSegments.Add(segment);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return listSegments;
        }

        /// <summary>
        /// Returns null when the file does not exist, or when the plain form fails and doNotDecrypt
        /// is true. Otherwise, an error in the encrypted fallback propagates from Decrypt or the
        /// XML reader.
        /// </summary>
        public static Template ReadXMLTemplate(string templateFilePath, bool doNotDecrypt = false)
        {

            Template template = null;

            try
            {
                if (File.Exists(templateFilePath))
                {
                    /* file exist*/
                    StreamReader streamReader = new StreamReader(templateFilePath);
                    string encodedString = streamReader.ReadToEnd();
                    streamReader.Close();
                    string rawString = "";
                    rawString = Base64Decode(encodedString);
                    try
                    {
                        template = DeSerializeXMLStringToObject(rawString);
                    }
                    catch (Exception)
                    {

                    } //ignore errors, just catching for encrypted option
                    // A null template here means the shifted-Base64 read produced no Template, so
                    // the file is treated as encrypted. Decrypt needs the original file text, not
                    // the decoded string.
                    if (template == null && !doNotDecrypt)
                    {
                        rawString = Decrypt(encodedString, NoteSerializer.passPhraseTemplate);
                        template = DeSerializeXMLStringToObject(rawString);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return template;
        }
        #endregion

        public static Template DeSerializeXMLStringToObject(string Xml)
        {
            var retObj = new XmlSerializer(typeof(Template));
            var sreader = new StringReader(Xml);
            var reader = new XmlTextReader(sreader);
            // With no resolver, the reader does not load external resources, such as DTDs or
            // entities, that the XML refers to.
            reader.XmlResolver = null;
            Template fObj = (Template)retObj.Deserialize(reader);


            reader.Close();
            sreader.Close();
            return fObj;
        }


    }
}
