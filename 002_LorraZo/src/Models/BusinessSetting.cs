namespace LorraZo.Models
{
    /// <summary>
    /// A message template saved by a business.
    /// </summary>
    public class BusinessSetting
    {
        public string Id { get; set; }
        public string BusinessId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
