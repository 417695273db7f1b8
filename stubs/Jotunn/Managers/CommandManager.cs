// Stand-in for Jotunn.Managers: console commands of mods. Once the game's console exists, each one is
// made a command of it, its help read then; the console passes it the words typed after its name.
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public class CommandManager
    {
        private static CommandManager _instance;
        public static CommandManager Instance { get { return _instance ?? (_instance = new CommandManager()); } }

        internal readonly List<ConsoleCommand> CustomCommands = new List<ConsoleCommand>();
        /// <summary>How many of CustomCommands are in the game's console.</summary>
        private int _inConsole;

        public void AddConsoleCommand(ConsoleCommand cmd)
        {
            if (cmd == null || string.IsNullOrEmpty(cmd.Name))
            {
                PrefabManager.Log.LogWarning("Tried to add a console command without a name");
                return;
            }
            if (CustomCommands.Exists(x => x.Name == cmd.Name) || Terminal.commands.ContainsKey(cmd.Name))
            {
                PrefabManager.Log.LogWarning("Console command " + cmd.Name + " already exists");
                return;
            }
            CustomCommands.Add(cmd);
            AddToConsole();
        }

        /// <summary>Makes the commands not in the game's console yet commands of it, once it exists.</summary>
        internal void AddToConsole()
        {
            if (global::Console.instance == null) return;
            for (; _inConsole < CustomCommands.Count; _inConsole++)
            {
                ConsoleCommand cmd = CustomCommands[_inConsole];
                new Terminal.ConsoleCommand(cmd.Name, cmd.Help, args => cmd.Run(args.Args.Skip(1).ToArray()), cmd.IsCheat);
            }
        }
    }
}
