// Stand-in for Jotunn.Managers: console commands of mods. Each one is made a command of the game's
// console, which passes it the words typed after the command name.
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
            new Terminal.ConsoleCommand(cmd.Name, cmd.Help, args => cmd.Run(args.Args.Skip(1).ToArray()), cmd.IsCheat);
        }
    }
}
