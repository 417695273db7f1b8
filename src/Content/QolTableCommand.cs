/*
 * One console command class serves both tables: the flag from the constructor picks the command
 * name, the help text and which table QolAdminTables.Command works on, and the same three options
 * are offered for both.
 */
using System.Collections.Generic;
using Jotunn.Entities;

namespace CysaRa.Content
{
    internal sealed class QolTableCommand : ConsoleCommand
    {
        private readonly bool _spawn;
        public QolTableCommand(bool spawn) { _spawn = spawn; }
        public override string Name { get { return _spawn ? "spawntable" : "droptable"; } }
        public override string Help { get { return Loc.T(_spawn ? "qoladmin_spawn_usage" : "qoladmin_drop_usage"); } }
        /// <summary>
        /// Returning false means the command is not flagged as a cheat command.
        /// </summary>
        public override bool IsCheat { get { return false; } }
        public override void Run(string[] args) { QolAdminTables.Command(_spawn, args); }
        public override List<string> CommandOptionList()
        {
            return new List<string> { "show", "reload", "example" };
        }
    }
}
