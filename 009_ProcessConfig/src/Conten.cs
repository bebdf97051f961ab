/*
 * Extends Args with a second TitleType tag, Belong, beside Title.
 */
namespace ProcessConfig
{
    public interface Conten : Args
    {
        TitleType Belong { get; set; }
    }
}
