/// <summary>
/// Single Close method for elements shown as modal.
/// </summary>
public interface ModalElement
{
	void Close();
}
