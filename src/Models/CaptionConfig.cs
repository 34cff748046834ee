namespace LORNEZA.Models;

/// <summary>
/// Rich-text caption overlay for a story item.
/// </summary>
public class CaptionConfig
{
    /// <summary>Caption text content.</summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>Hex color string, e.g. "#FFFFFF".</summary>
    public string HexColor { get; set; } = "#FFFFFF";

    /// <summary>One of: "plain", "bold", "italic", "shadow", "outline".</summary>
    public string Style { get; set; } = "plain";

    /// <summary>Point size.</summary>
    public double FontSize { get; set; } = 16;

    /// <summary>0.0 = left, 1.0 = right (relative to image/video width).</summary>
    public double PositionX { get; set; } = 0.5;

    /// <summary>0.0 = top, 1.0 = bottom (relative to image/video height).</summary>
    public double PositionY { get; set; } = 0.8;
}
