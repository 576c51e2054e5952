/*
 * The contract for a channel-bound task that TaskCenter finds by Name and then starts, pauses,
 * restarts or runs.
 */
using System.Threading.Tasks;
using BrariZa.Commun;

namespace BrariZa.Tsk
{
    //task interface
    public interface Task
    {
        CommunChannel Channel { get; }

        string Name { get; }

        void Start();

        void Pause();

        void Restart();

        /// <param name="mode"> 0:standard
        ///             </param>
        void Run(int mode);
    }
}
