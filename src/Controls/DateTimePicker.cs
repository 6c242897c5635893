namespace SelsaRo.U8.Framework.DateTimePicker
{
    /// <summary>
    /// The working-date picker of the login dialog.
    /// </summary>
    public class DateTimePicker : System.Windows.Forms.DateTimePicker
    {
    }
}
