namespace MagnuM
{
    /// <summary>
    /// Values come from their position, so inserting a member shifts the values of the later ones.
    /// </summary>
    public enum AppSection
    {
        AlarmSystemsList,
        /// <summary>
        /// Pin code input form (on start app)
        /// </summary>
        EnterPersonalCode,
        /// <summary>
        /// Bottom Menu manipulation and user navigation
        /// </summary>
        MainManipulation,
        Map
    }
}
