/*
 * Common contract every message struct implements: one TitleType tag naming the message kind.
 */
namespace ProcessConfig
{
    public interface Args
    {
        TitleType Title { get; set; }
    }
}
