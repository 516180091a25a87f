/*
 * A number picker with plus, minus and text-field input. It keeps its value clamped to
 * 0..maxNumber and snapped down to a multiple of changeAmount, and fires onNumberChanged on
 * changes. The first Init sets a plain range and starting value. The second treats the value as an
 * index into a custom progression, shows that entry, and disables typed input.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class NumberPanel : MonoBehaviour
{
	public Button minusButton;
	public Button plusButton;
	public InputField inputField;
	public Text minusText;
	public Text plusText;
	public Text	inputText;

	public UnityEvent onNumberChanged;

	public int number { get; private set; }
	/// <summary>
	/// Step size for the buttons and also the snapping modulus in ValidateNumber, so it must not be
	/// zero.
	/// </summary>
	private int changeAmount	= 1;
	private int maxNumber;
	private int[] customProgression;

	private void Start()
	{
		plusButton.onClick.AddListener(Plus);
		minusButton.onClick.AddListener(Minus);
		inputField.onEndEdit.AddListener(FieldValueChanged);
	}

	public void Init(UnityAction numberChangedAction, bool active, int maxNumber, int changeAmount, int defaultNumber)
	{
		this.maxNumber			= maxNumber;
		this.changeAmount		= changeAmount;

		SetNumberPanelActive(active);
		// The starting value is applied without firing the callback, and the listener is only
		// added afterwards.
		SetNumber(defaultNumber, false);

		onNumberChanged.AddListener(numberChangedAction);
	}

	public void Init(UnityAction numberChangedAction, bool active, int[] customProgression)
	{
		// maxNumber becomes the last valid index. changeAmount keeps its current value, 1 unless
		// set earlier.
		this.maxNumber = customProgression.Length - 1;
		SetNumberPanelActive(active);
		onNumberChanged.AddListener(numberChangedAction);

		this.customProgression = customProgression;
		if (customProgression != null) {
			inputField.interactable = false;
		}
	}

	public void Plus()
	{
		number += changeAmount;
		ValidateNumber();
	}

	public void Minus()
	{
		number -= changeAmount;
		ValidateNumber();
	}

	public void FieldValueChanged(string value)
	{
		int val;
		// Text that does not parse keeps the previous number. ValidateNumber still rewrites the
		// field and fires the callback.
		if (int.TryParse(value, out val)) {
			number = val;
		}
		ValidateNumber();
	}

	private void ValidateNumber(bool executeCallback = true)
	{
		// Example: maxNumber 10, changeAmount 3 and number 11 clamp to 10, then 10 - (10 % 3) = 9.
		number = Mathf.Min(maxNumber, Mathf.Max(0, number));
		number = number - (number % changeAmount);

		if (customProgression == null) {
			inputField.text = number.ToString();
		}
		else {
			// After clamping the number lies in 0..Length-1, so it is a valid index into the
			// progression.
			inputField.text = customProgression[number].ToString();
		}
		if (executeCallback) {
			onNumberChanged.Invoke();
		}
	}

	public void SetNumber(int number, bool executeCallback = false)
	{
		this.number = number;
		ValidateNumber(executeCallback);
	}

	public void SetNumberPanelActive(bool active)
	{
		minusButton.interactable	= active;
		plusButton.interactable		= active;
		inputField.interactable		= active;

		minusText.enabled			= active;
		plusText.enabled			= active;
        inputText.enabled           = active;
    }
}
