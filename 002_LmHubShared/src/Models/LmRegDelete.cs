/*
 * Identifies a registration to delete by its RegCode together with the Email.
 */
namespace LmHub.Shared.Models
{
    // Model of data to delete the registration
    public class LmRegDelete
    {
        public string RegCode { get; set; }
        public string Email { get; set; }

        public LmRegDelete() { }
    }
}
