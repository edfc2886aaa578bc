/*
 * Builds rows of five symbol tiles and keeps a short list of recently typed symbols in the current
 * user's registry. CheckAndStoreSymbols filters text down to characters that are neither on the
 * keyboard nor in the symbol library, then pushes them onto the front of the stored list.
 * ReturnSymbolLibrary reads that list back and places its row above the library rows.
 */
using DrawingNotesXML;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DrawingNotes.Notes;

public static class SymbolMethods
{
    public const string APPNAME = "Versa Note";
    /// <summary>
    /// Value name under the subkey; it holds the recent symbols joined by single spaces.
    /// </summary>
    public const string RECENT_SYMBOLS = "Recent Symbols";

    public static ObservableCollection<SymbolTileModel> ReturnSymbolLibrary(Template template)
    {
        ObservableCollection<SymbolTileModel> symbolLibraryList = new();
        if (template == null)
        {
            return symbolLibraryList;
        }

        var symbolLibrary = template.SymbolLibrary;
        var recentSymbols = GetRecentSymbols();
        if (recentSymbols.Count > 0)
        {
            // Recent rows go in at index 0, so building them before the appended library rows
            // keeps them on top.
            BuildSymbolTileRowList(ref symbolLibraryList, recentSymbols, true);
        }

        if (symbolLibrary == null)
        {
            return symbolLibraryList;
        }

        BuildSymbolTileRowList(ref symbolLibraryList, symbolLibrary.ToList(), false);

        return symbolLibraryList;
    }

    /// <summary>
    /// Removes the first row flagged Recent and inserts a rebuilt one at the top. When no recent
    /// symbols are stored, the collection is returned untouched.
    /// </summary>
    public static ObservableCollection<SymbolTileModel> ReturnSymbolLibrary(
        ObservableCollection<SymbolTileModel> symbolTileRowList)
    {
        var recentSymbols = GetRecentSymbols();
        if (recentSymbols.Count > 0)
        {
            SymbolTileModel recentSymbolTileRow = symbolTileRowList.FirstOrDefault(x => x.Recent);

            if (recentSymbolTileRow != null)
            {
                //recent symbols exist, update the obs collection by removing the old row
                var removeRowAt = symbolTileRowList.IndexOf(recentSymbolTileRow);
                symbolTileRowList.RemoveAt(removeRowAt);
            }

            BuildSymbolTileRowList(ref symbolTileRowList, recentSymbols, true);
        }

        return symbolTileRowList;
    }

    /// <summary>
    /// Fills rows five symbols at a time and appends each row, or inserts it at index 0 when recent
    /// is true. Example with seven symbols: five fill one row and i returns to 1, then two fill
    /// Symbol1 and Symbol2 and leave i at 3, so a partial row is added after the loop.
    /// </summary>
    public static ObservableCollection<SymbolTileModel>
        BuildSymbolTileRowList(ref ObservableCollection<SymbolTileModel> symbolLibraryList, List<string> symbols, bool recent)
    {
        var i = 1;
        var symbolTileRow = new SymbolTileModel { Recent = recent };
        foreach (var symbol in symbols)
        {
            if (i == 1)
            {
                symbolTileRow.Symbol1 = symbol;
            }
            else if (i == 2)
            {
                symbolTileRow.Symbol2 = symbol;
            }
            else if (i == 3)
            {
                symbolTileRow.Symbol3 = symbol;
            }
            else if (i == 4)
            {
                symbolTileRow.Symbol4 = symbol;
            }
            else if (i == 5)
            {
                // Set to 0 so that the i++ below starts the next row at Symbol1.
                i = 0;
                symbolTileRow.Symbol5 = symbol;
                if (recent)
                {
                    symbolLibraryList.Insert(0, symbolTileRow);
                }
                else
                {
                    symbolLibraryList.Add(symbolTileRow);
                }

                symbolTileRow = new SymbolTileModel();
            }

            i++;
        }

        // add the last, partly filled row
        if (i > 1 && i < 6)
        {
            // i is 1 after an empty list or after a multiple of five symbols, so no empty row is
            // added.
            if (recent)
            {
                symbolLibraryList.Insert(0, symbolTileRow);
            }
            else
            {
                symbolLibraryList.Add(symbolTileRow);
            }
        }

        return symbolLibraryList;
    }

    /// <summary>
    /// Both overloads store only the characters that GetNonKeyboardCharacterCodes returns.
    /// </summary>
    public static void CheckAndStoreSymbols(Template template, string textSegment)
    {
        List<char> newSymbols = GetNonKeyboardCharacterCodes(template.SymbolLibrary, textSegment);
        if (newSymbols.Count > 0)
        {
            StoreRecentSymbols(newSymbols);
        }
    }

    public static void CheckAndStoreSymbols(string[] symbolLibrary, string textSegment)
    {
        List<char> newSymbols = GetNonKeyboardCharacterCodes(symbolLibrary, textSegment);
        if (newSymbols.Count > 0)
        {
            StoreRecentSymbols(newSymbols);
        }
    }

    /// <summary>
    /// Keeps the text's order and repeats: with an empty library, "R°°" yields ° twice.
    /// </summary>
    private static List<char> GetNonKeyboardCharacterCodes(string[] symbolLibrary, string textSegment)
    {
        //get all the chars that exist in the symbol library
        List<char> libraryChars = null;
        if (symbolLibrary == null)
        {
            libraryChars = [];
        }
        else
        {
            libraryChars = string.Join("", symbolLibrary).ToCharArray().ToList();
        }

        //return an empty list if there is no text segment
        if (textSegment == "" || textSegment == null)
        {
            return [];
        }

        //get all the chars that exist on the keyboard
        string keyboardChars =
            "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ`~1234567890-=!@#$%^&*()_+[]\\;',.{}|:\"<>? \r\n";

        // The set includes space, CR and LF, so spaces and line breaks never count as symbols.
        var keyboardCharStrings = keyboardChars.ToCharArray().ToList();

        //remove any keyboard characters from the text segment
        var charsWithoutKeyboardChars = textSegment.ToCharArray().ToList().Where(x => !keyboardCharStrings.Any(y => y == x)).ToList();

        //now remove any library chars from the text segment
        List<char> specialChars =
            charsWithoutKeyboardChars.Where(x => !libraryChars.Any(y => y == x)).ToList();

        return specialChars;
    }

    /// <summary>
    /// Splits the stored value on spaces, most recent first; a missing key or value, or any
    /// exception, gives an empty list.
    /// </summary>
    public static List<string> GetRecentSymbols()
    {
        var newSymbols = new List<string>();
        try
        {
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            key = key.OpenSubKey(@"SOFTWARE\DordaFen\" + APPNAME);
            if (key != null)
            {
                var symbols = (string)key.GetValue(RECENT_SYMBOLS);
                if (symbols != null)
                {
                    newSymbols = symbols.Split(' ').ToList();
                }
            }
        }
        catch (Exception ex)
        {
        }

        return newSymbols;
    }

    /// <summary>
    /// Puts each symbol not yet stored at the front, dropping the last entry when five are held.
    /// Example: stored x a b c d plus new y, y gives y x a b c, because the second y is already
    /// present.
    /// </summary>
    private static void StoreRecentSymbols(List<char> newSymbols)
    {
        //get the existing recent symbols
        var existingFiveSymbols = GetRecentSymbols();
        foreach (var s in newSymbols)
        {
            if (existingFiveSymbols.Contains(s.ToString()))
            {
                continue;
            }

            if (existingFiveSymbols.Count == 5)
            {
                existingFiveSymbols.RemoveAt(4);
            }

            // Reverse, Add and Reverse together insert at index 0.
            existingFiveSymbols.Reverse();
            existingFiveSymbols.Add(s.ToString());
            existingFiveSymbols.Reverse();
        }

        //now save it to registry
        try
        {
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            // Failures here reach the caller, unlike on the read path.
            key = key.CreateSubKey(@"SOFTWARE\DordaFen\" + APPNAME);
            key.SetValue(RECENT_SYMBOLS, string.Join(" ", existingFiveSymbols));
        }
        catch (Exception ex)
        {
            throw;
        }
    }
}
