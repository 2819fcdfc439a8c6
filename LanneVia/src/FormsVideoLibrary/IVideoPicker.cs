/*
 * Contract for asynchronously obtaining a video file, returned as a string.
 */
using System.Threading.Tasks;

namespace FormsVideoLibrary
{
    public interface IVideoPicker
    {
        Task<string> GetVideoFileAsync();
    }
}
