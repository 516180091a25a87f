/// <summary>
/// Keeps at most one open modal element in a static slot. Setting a new element closes the previous
/// one, clearing only works for the current holder, and GameStarted empties the slot.
/// </summary>
public class ModalManager {
	private static ModalElement currentModalElement;

	private ModalManager() {
	}

	public static void GameStarted() {
		currentModalElement = null;
	}

	public static void SetModalElement( ModalElement element ) {
		if ( currentModalElement != null ) {
			currentModalElement.Close();
		}
		currentModalElement = element;
	}

	public static void SetNotModalElement( ModalElement element ) {
		if ( currentModalElement == element ) {
			currentModalElement = null;
		}
	}

	public static bool IsModal() {
		return currentModalElement != null;
	}
}
