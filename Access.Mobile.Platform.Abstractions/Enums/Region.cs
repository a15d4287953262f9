namespace Access.Mobile.Platform.Abstractions.Enums
{
    /// <summary>
    /// Stored as its number under PreferenceServiceKeys.CurrentRegion.
    /// </summary>
    public enum Region
    {
        UnitedKingdom,
        AustraliaAndNewZealand
    }
}
