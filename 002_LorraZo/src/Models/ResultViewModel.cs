namespace LorraZo.Models
{
    /// <summary>
    /// The result of the Notification and IO APIs; the app reads none of its fields.
    /// </summary>
    public class ResultViewModel
    {
    }
}
