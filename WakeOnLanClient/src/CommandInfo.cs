/*
 * Holds one command's method name and its raw parameter text.
 */
namespace WakeOnLanClient
{
    struct CommandInfo
    {
        public string Method { get; set; }

        public string Params { get; set; }
    }
}
