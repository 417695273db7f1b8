// Stand-in for Jotunn.Managers: the skills a mod adds. This add-on adds none, so it only has its
// instance.
namespace Jotunn.Managers
{
    public class SkillManager
    {
        private static SkillManager _instance;
        public static SkillManager Instance { get { return _instance ?? (_instance = new SkillManager()); } }
    }
}
