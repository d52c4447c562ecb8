namespace ModelInspector.Model;

/// <summary>
/// Bit flags describing why/how an element is hidden or otherwise notable
/// (hidden status is reported in explicit bit flags).
/// </summary>
[System.Flags]
public enum ElementFlags
{
    /// <summary>
    /// Flags combine, so an element can carry several reasons at once, e.g. HiddenInView | InGroup
    /// = 129.
    /// </summary>
    None = 0,
    HiddenInView = 1 << 0,
    CategoryHiddenInView = 1 << 1,
    HiddenByViewFilter = 1 << 2,
    HiddenByWorkset = 1 << 3,
    ImportedCad = 1 << 4,
    LinkedCad = 1 << 5,
    ExplodedCad = 1 << 6,
    InGroup = 1 << 7,
    HiddenConstraint = 1 << 8,
    HasWarning = 1 << 9,
    InDesignOption = 1 << 10,
    Pinned = 1 << 11,
    /// <summary>
    /// Bits 0 to 12 are used; new flags should take the next unused shift.
    /// </summary>
    Monitored = 1 << 12
}
