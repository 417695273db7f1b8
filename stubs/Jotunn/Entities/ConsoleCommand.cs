// Stand-in for Jotunn.Entities: a console command a mod adds through the CommandManager.
using System.Collections.Generic;

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        /// <summary>The word typed to run it.</summary>
        public abstract string Name { get; }
        public abstract string Help { get; }
        /// <summary>Only runs with cheats (devcommands) on.</summary>
        public virtual bool IsCheat { get { return false; } }

        /// <summary>Runs with the words typed after the name.</summary>
        public abstract void Run(string[] args);

        /// <summary>The words offered for the first argument.</summary>
        public virtual List<string> CommandOptionList()
        {
            return new List<string>();
        }
    }
}
