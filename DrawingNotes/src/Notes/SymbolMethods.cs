/*
 * Builds the rows of a symbol picker and keeps a short list of recently used symbols in the
 * current user's registry. Each SymbolTileModel holds up to five symbol strings for one row.
 * ReturnSymbolLibrary reads the recent list, and BuildSymbolTileRowList cuts it and the template
 * library into rows, with recent rows inserted at the top. CheckAndStoreSymbols picks out
 * characters of a text segment that are neither keyboard characters nor in the library, and
 * StoreRecentSymbols merges them into the stored list, newest first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DrawingNotesXML;
using Microsoft.Win32;


namespace DrawingNotes.Notes
{
    //Symbol library structured with five symbols per tile
    public class SymbolTileModel
    {
        /// <summary>
        /// Setting Recent to true also sets BorderThickness to 1, which otherwise stays 0; setting
        /// it back to false keeps the border. The refresh overload of ReturnSymbolLibrary uses this
        /// flag to find the old recent row.
        /// </summary>
        private bool _recent = false;
        public bool Recent { get => _recent;
            set
            {
                _recent = value;
                if (value)
                {
                    BorderThickness = 1;
                }
            } 
        }

        public int BorderThickness { get; set;}

        private string _symbol1;
        /// <summary>
        /// A symbol longer than one character lowers its cell's font from 12 to 8, and a later
        /// single character does not restore 12; the other four slots follow the same rule.
        /// </summary>
        public string Symbol1 { get =>_symbol1;set
        {
                _symbol1 = value;
                if(value.Length > 1)
                {
                    FontSize1 = 8;
                }
        } }
        private string _symbol2;
        public string Symbol2
        {
            get => _symbol2; set
            {
                _symbol2 = value;
                if (value.Length > 1)
                {
                    FontSize2 = 8;
                }
            }
        }
        private string _symbol3;
        public string Symbol3
        {
            get => _symbol3; set
            {
                _symbol3 = value;
                if (value.Length > 1)
                {
                    FontSize3 = 8;
                }
            }
        }
        private string _symbol4;
        public string Symbol4
        {
            get => _symbol4; set
            {
                _symbol4 = value;
                if (value.Length > 1)
                {
                    FontSize4 = 8;
                }
            }
        }
        private string _symbol5;
        public string Symbol5
        {
            get => _symbol5; set
            {
                _symbol5 = value;
                if (value.Length > 1)
                {
                    FontSize5 = 8;
                }
            }
        }

        public int FontSize1 { get; set; } = 12;
        public int FontSize2 { get; set; } = 12;
        public int FontSize3 { get; set; } = 12;
        public int FontSize4 { get; set; } = 12;
        public int FontSize5 { get; set; } = 12;
    }

    public static class SymbolMethods
    {
        /// <summary>
        /// APPNAME ends the per-user registry subkey path and RECENT_SYMBOLS names the value
        /// holding the list.
        /// </summary>
        public const string APPNAME = "Versa Note";
        public const string RECENT_SYMBOLS = "Recent Symbols";

        /// <summary>
        /// Recent rows come first, then the library rows; a null template gives an empty list, and
        /// a null library gives only the recent rows.
        /// </summary>
        public static ObservableCollection<SymbolTileModel> ReturnSymbolLibrary(Template template)
        {
            ObservableCollection<SymbolTileModel> symbolTileRowList = new ObservableCollection<SymbolTileModel>();

            if (template == null) { return symbolTileRowList; }
            string[] symbolLibrary = template.SymbolLibrary;

            //Check to see if any recent symbols exist
            List<string> recentSymbolList = GetRecentSymbols();

            //Build the row tiles for the recent symbols
            if(recentSymbolList.Count > 0)
            {
                symbolTileRowList = BuildSymbolTileRowList(ref symbolTileRowList, recentSymbolList, true);
            }

            if (symbolLibrary == null) { return symbolTileRowList; }


            //Build the row tiles from the template library
            symbolTileRowList = BuildSymbolTileRowList(ref symbolTileRowList, symbolLibrary.ToList(),false);

           

            return symbolTileRowList;
        }

        /// <summary>
        /// Refresh form: when recent symbols are stored, the first row flagged Recent is removed
        /// and new recent rows go in at the top; with none stored, the list is returned untouched.
        /// </summary>
        public static ObservableCollection<SymbolTileModel> ReturnSymbolLibrary(ObservableCollection<SymbolTileModel> symbolTileRowList)
        {
            //Check to see if any recent symbols exist
            List<string> recentSymbolList = GetRecentSymbols();

            //Build the row tiles for the recent symbols
            if (recentSymbolList.Count > 0)
            {
                //Get rid of any glyphs that exist
                 SymbolTileModel recentGlyphRow = symbolTileRowList.FirstOrDefault(x => x.Recent == true);
                if(recentGlyphRow != null)
                {
                    int index = symbolTileRowList.IndexOf(recentGlyphRow);
                    symbolTileRowList.RemoveAt(index);
                }


                symbolTileRowList = BuildSymbolTileRowList(ref symbolTileRowList, recentSymbolList, true);
            }

            return symbolTileRowList;
        }
        

        /// <summary>
        /// symbolIndex runs 1 to 5 and restarts after each full row. With seven symbols, the first
        /// five fill one tile, the sixth and seventh fill Symbol1 and Symbol2 of a second, and
        /// symbolIndex ends at 3.
        /// </summary>
        public static ObservableCollection<SymbolTileModel> BuildSymbolTileRowList(ref ObservableCollection<SymbolTileModel> symbolLibraryList, List<string>symbols, bool recent)
        {
            int symbolIndex = 1;

            SymbolTileModel symbolRow = new SymbolTileModel();
            symbolRow.Recent = recent;
            
            foreach (string symbol in symbols)
            {
                

                if (symbolIndex == 1)
                {
                    symbolRow.Symbol1 = symbol;
                }
                else if(symbolIndex == 2)
                {
                    symbolRow.Symbol2 = symbol;
                }
                else if(symbolIndex == 3)
                {
                    symbolRow.Symbol3 = symbol;
                }
                else if(symbolIndex == 4)
                {
                    symbolRow.Symbol4 = symbol;
                }
                else if(symbolIndex == 5)
                {
                    //Reset the index
                    symbolIndex = 0;
                    //Store the current symbol
                    symbolRow.Symbol5 = symbol;

                    //Add tile to list
                    if(recent)
                    {
                        // Recent rows are inserted at index 0, so a later partial recent row lands
                        // above the earlier full one.
                        symbolLibraryList.Insert(0,symbolRow);
                    }
                    else
                    {
                        symbolLibraryList.Add(symbolRow);
                    }

                    //Create a new tile
                    symbolRow = new SymbolTileModel();
                }

                //Increment the symbol index
                symbolIndex++;
            }

            // Adds the partly filled last row; symbolIndex is 1 after a full row or when there
            // were no symbols, so nothing extra is added then.
            if(symbolIndex > 1 && symbolIndex < 6)
            {
                if (recent)
                {
                    symbolLibraryList.Insert(0, symbolRow);
                }
                else
                {
                    symbolLibraryList.Add(symbolRow);
                }
            }



            return symbolLibraryList;
        }

        /// <summary>
        /// Nothing is written to the registry when the segment has no new symbols.
        /// </summary>
        public static void CheckAndStoreSymbols(Template template, string textSegment)
        {
            //Get non keyboard characters
            List<char> newSymbols = GetNonKeyboardCharacterCodes(template.SymbolLibrary, textSegment);

            //If there are new symbols add them to the list of previous symobols
            if (newSymbols.Count > 0)
            {
                StoreRecentSymbols(newSymbols);
            }
        }

        public static void CheckAndStoreSymbols(string[] symbolLibrary, string textSegment)
        {
            //Get non keyboard characters
            List<char> newSymbols = GetNonKeyboardCharacterCodes(symbolLibrary, textSegment);

            //If there are new symbols add them to the list of previous symobols
            if (newSymbols.Count > 0)
            {
                StoreRecentSymbols(newSymbols);
            }
        }

        private static List<char> GetNonKeyboardCharacterCodes(string[] symbolLibrary, string textSegment)
        {
            //Create a char library
            List<char> libraryChars = null;
            // A null library excludes nothing.
            if(symbolLibrary == null)
            {
                libraryChars = new List<char>();
            }
            else
            {
                // Entries are flattened to single characters, so a multi-character entry excludes
                // each of its characters.
                libraryChars = string.Join("", symbolLibrary).ToCharArray().ToList();
            }

            if(textSegment == "" || textSegment == null)
            {
                return new List<char>();
            }

            // Characters in this set count as typed from a keyboard: ASCII letters, digits, the
            // listed punctuation, space, carriage return and line feed.
            string keyboardString = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ`~1234567890-=!@#$%^&*()_+[]\\;',.{}|:\"<>? \r\n";

            List<char> keyboardChars = keyboardString.ToCharArray().ToList();
            List<char> textSegmentChars = textSegment.ToCharArray().ToList();

            //Create a list of toxt segment characters that are not keyboard chars
            List<char> non_keyboard_chars = textSegmentChars.Where((x) => keyboardChars.Any(y => y == x) == false).ToList();
            // For "Ø10 ±0.1" with Ø in the library, the result is [±]; a symbol that repeats in
            // the text appears once per occurrence.
            List<char> new_chars = non_keyboard_chars.Where((x) => libraryChars.Any(y => y == x) == false).ToList();

            return new_chars;
        }

        public static List<string>GetRecentSymbols()
        {
            
            List<string> symbolList = new List<string>();

            // Any failure while reading, such as a value that is not a string, yields the empty
            // list.
            try
            {
                //Create/Open the application registry 
                RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);

                // OpenSubKey returns null when the subkey is absent, which leaves the list empty.
                baseKey = baseKey.OpenSubKey(@"SOFTWARE\DordaFen\" + APPNAME);

                if(baseKey != null)
                {
                    //Read the stored recent symbols
                    string symbolListStr = (string)baseKey.GetValue(RECENT_SYMBOLS);

                    if(symbolListStr != null)
                    {
                        // Space is in the keyboard set and so never becomes a stored symbol, which
                        // makes it a usable separator.
                        symbolList = symbolListStr.Split(' ').ToList();
                    }
                }
            }
            catch (Exception ex)
            {
               //This method is not critical if the key does not exis
                //it will default to an empty list of symbols
            }
            return symbolList;
        }

        private static void StoreRecentSymbols(List<char>newSymbols)
        {
            List<string> prevSymbolsList = GetRecentSymbols();

            //Add any non existing symbols to the list
            foreach(var symbol in newSymbols)
            {
                // Symbols already present are skipped, so one repeated in the text is stored once;
                // a full list of five first drops its last, oldest entry.
                if(!prevSymbolsList.Contains(symbol.ToString()))
                {
                    //Add before reaching 5 or remove the last one
                    if(prevSymbolsList.Count == 5)
                    {
                        prevSymbolsList.RemoveAt(4);
                    }

                    //Reverse the list so the new symbol is added
                    //at the front of the recently used list
                    prevSymbolsList.Reverse();
                    // Reverse, append, reverse puts the new symbol at the front: [a,b,c,d] becomes
                    // [d,c,b,a], then [d,c,b,a,f], then [f,a,b,c,d].
                    prevSymbolsList.Add(symbol.ToString());
                    prevSymbolsList.Reverse();
                }
            }

            try
            {
                //Create/Open the application registry 
                RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                // CreateSubKey opens the key or creates it; unlike the read path, a write failure
                // is rethrown to the caller.
                baseKey = baseKey.CreateSubKey(@"SOFTWARE\DordaFen\" + APPNAME);
                baseKey.SetValue(RECENT_SYMBOLS, string.Join(" ", prevSymbolsList));

            }
            catch (Exception ex)
            {
               throw;
            }
        }
    }
}
