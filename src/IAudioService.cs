/*
 * Plays and stops the app's sounds, each one chosen by an EAudio value.
 */
using System.Threading.Tasks;

namespace MagnuM
{
    public interface IAudioService
    {
        Task PlayAsync(EAudio audio);
        Task StopAsync(EAudio audio);
        Task StopAllAsync();
    }
}
