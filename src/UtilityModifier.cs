/// <summary>
/// Priorities for AI interaction proposals, on the same scale as InteractionInfo.priority (idle
/// actions 10, player orders 75 to 90).
/// </summary>
public class UtilityModifier
{
    public static class OrderPriority
    {
        /// <summary>
        /// Above every need and player order, so the action is taken at once.
        /// </summary>
        public const int InteractNow = 100;

        /// <summary>
        /// Below needs and player orders, above idle actions.
        /// </summary>
        public const int Prudent = 50;
    }
}
