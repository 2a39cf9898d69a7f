/*
 * Count response: Results is a public field holding the password_count integer.
 */
namespace Pelrevio.MyPasswordApp.Models
{
    public class APIPasswordCount
    {
        public int password_count { get; set; }
    }
    public class APIPasswordCountReturn :APIBase
    {
        public APIPasswordCount results;
    }
}
