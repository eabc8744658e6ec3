/*
 * Lists the card-holding modes: None, Hold and View.
 */
namespace Platform.View.Avatars {
    public enum CardHoldMode {
        None,
        Hold,
        View
    }
}
