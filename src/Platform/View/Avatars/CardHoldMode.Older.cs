namespace Platform.View.Avatars
{
    // Положение веера в левой руке.
    public enum CardHoldMode
    {
        /// <summary>
        /// None is the default value and lowers the left hand.
        /// </summary>
        None,
        Hold,
        View
    }
}
