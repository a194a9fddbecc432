/*
 * Defines the three role names as lowercase, reassignable static string values.
 */
namespace LorraZo
{
    public static class RoleType
    {
        public static string Customer = "customer";
        public static string Business = "business";
        public static string Admin = "admin";
    }
}
