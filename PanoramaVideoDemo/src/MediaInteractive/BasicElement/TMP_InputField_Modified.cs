namespace TMPro
{
    /// <summary>
    /// The app's input field type. TextInputController uses only the base field's members.
    /// </summary>
    public class TMP_InputField_Modified : TMP_InputField
    {
    }
}
