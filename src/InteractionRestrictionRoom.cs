/// <summary>
/// Restricts interaction of actors depending on being in the specified room or when not being in the specified room
/// </summary>
public class InteractionRestrictionRoom : InteractionRestriction
{
    private Room room; // The specified room
    private bool shouldBeInRoom; // Does the interacting object need to be in the room or does the obejct need to not be in the room

    /// <summary>
    /// Used to look up which room the interactable's position falls in.
    /// </summary>
    private ConstructionManager constructionManager;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="room">The specified room</param>
    /// <param name="shouldBeInRoom">Does the interacting object need to be in the room or does the obejct need to not be in the room</param>
    public InteractionRestrictionRoom(Room room, bool shouldBeInRoom, ConstructionManager constructionManager)
    {
        this.room = room;
        this.shouldBeInRoom = shouldBeInRoom;
        this.constructionManager = constructionManager;
    }

    /// <summary>
    /// Returns the restriction status for the actor
    /// </summary>
    public override bool IsRestricted(Interactable interactable, Interaction interaction, HumanAI actor, bool issuedByAI, out string reason)
    {
        // The reason stays empty on every path.
        reason = "";
        // The interactable's position is tested, not the actor's; the room comparison is by
        // reference, and the result is inverted when shouldBeInRoom is false.
        return shouldBeInRoom != (constructionManager.GetRoomOfPoint(new GridPoint(interactable.GetWorldPosition(), true)) == room);
    }
}
