namespace Access.Mobile.Platform.Abstractions.Messaging
{
    /// <summary>
    /// Carries how many digits have been entered, never the digits.
    /// </summary>
    public class PinNumberEnteredMessage
    {
        public PinNumberEnteredMessage(int numbersEntered)
        {
            NumbersEntered = numbersEntered;
        }

        public int NumbersEntered { get; }
    }
}
