namespace Ralbevel.Mvvm
{
    /// <summary>
    /// One registration of the Messenger: the recipient's action and the code it was registered with.
    /// </summary>
    public class ActionIdentifier
    {
        public WeakReferenceAction Action { get; set; }

        public string IdentificationCode { get; set; }
    }
}
