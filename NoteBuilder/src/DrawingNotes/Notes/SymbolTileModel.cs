/*
 * Holds one row of up to five symbol tiles, each with its own font size, plus a border flag;
 * SymbolMethods.BuildSymbolTileRowList fills these rows. Setting Recent to true gives the row a
 * border of 1. Any symbol longer than one character drops its tile's font from the default 12 to
 * 8.
 */
namespace DrawingNotes.Notes;

public class SymbolTileModel
{
    private bool _recent;
    private string _symbol1;
    private string _symbol2;
    private string _symbol3;
    private string _symbol4;
    private string _symbol5;

    /// <summary>
    /// Only a true value changes BorderThickness; false leaves it as it was, 0 by default.
    /// </summary>
    public bool Recent
    {
        get => _recent;
        set
        {
            _recent = value;
            if (value)
            {
                BorderThickness = 1;
            }
        }
    }

    public int BorderThickness { get; set; }

    /// <summary>
    /// Symbol1 to Symbol5 share one rule: a length above one sets the matching FontSize to 8, and
    /// shorter values leave it as already set.
    /// </summary>
    public string Symbol1
    {
        get => _symbol1;
        set
        {
            _symbol1 = value;
            if (value.Length > 1)
            {
                FontSize1 = 8;
            }
        }
    }

    public string Symbol2
    {
        get => _symbol2;
        set
        {
            _symbol2 = value;
            if (value.Length > 1)
            {
                FontSize2 = 8;
            }
        }
    }

    public string Symbol3
    {
        get => _symbol3;
        set
        {
            _symbol3 = value;
            if (value.Length > 1)
            {
                FontSize3 = 8;
            }
        }
    }

    public string Symbol4
    {
        get => _symbol4;
        set
        {
            _symbol4 = value;
            if (value.Length > 1)
            {
                FontSize4 = 8;
            }
        }
    }

    public string Symbol5
    {
        get => _symbol5;
        set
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
