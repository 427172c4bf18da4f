/*
 * Holds fixed integer constants and shared VisualStyleHelper instances in four classes, plus a
 * class of string constants. In each of the four integer classes a private BaseValue sits just
 * below a run of consecutive Command numbers. The Option and GroupValue constants beside them are
 * small values starting at 1. Every field is const or static readonly, so instances made through
 * the empty public constructors hold no state.
 */
namespace Support
{

    /// <summary>
    /// Command1 to Command10 take 5633 to 5642, which is BaseValue plus 1 to 10. They are written
    /// as literals, so editing BaseValue does not move them.
    /// </summary>
    internal class ShellCommands
    {
        /// <summary>
        /// This is private, so code outside the class sees only the literal command numbers and
        /// never the base they count from.
        /// </summary>
        private const int BaseValue = 5632;
        /// <summary>
        /// Option1, Option2, Option3, Option8 and Option9 all equal 1, so code that receives one of
        /// these values cannot tell which name produced it. Option4 to Option7 run from 2 to 5.
        /// </summary>
        public const int Option1 = 1;
        public const int Option2 = 1;
        public const int Option3 = 1;
        public const int Option4 = 2;
        public const int Option5 = 3;
        public const int Option6 = 4;
        public const int Option7 = 5;
        public const int Option8 = 1;
        public const int Option9 = 1;
        /// <summary>
        /// Because these are static readonly, each helper is created once when the class is first
        /// initialized, and every caller shares that same instance.
        /// </summary>
        public static readonly VisualStyleHelper Command1 = new VisualStyleHelper(5633);
        public static readonly VisualStyleHelper Command2 = new VisualStyleHelper(5634);
        public static readonly VisualStyleHelper Command3 = new VisualStyleHelper(5635);
        public static readonly VisualStyleHelper Command4 = new VisualStyleHelper(5636);
        public static readonly VisualStyleHelper Command5 = new VisualStyleHelper(5637);
        public static readonly VisualStyleHelper Command6 = new VisualStyleHelper(5638);
        public static readonly VisualStyleHelper Command7 = new VisualStyleHelper(5639);
        public static readonly VisualStyleHelper Command8 = new VisualStyleHelper(5640);
        public static readonly VisualStyleHelper Command9 = new VisualStyleHelper(5641);
        public static readonly VisualStyleHelper Command10 = new VisualStyleHelper(5642);
        /// <summary>
        /// Nothing to set up, since all data lives in static members.
        /// </summary>
        public ShellCommands()
        {
        }
    }

    /// <summary>
    /// Same layout on a smaller scale: BaseValue 6144, two options, and three commands numbered
    /// 6145 to 6147.
    /// </summary>
    internal class ExplorerCommands
    {
        private const int BaseValue = 6144;
        public const int Option1 = 1;
        public const int Option2 = 2;
        public static readonly VisualStyleHelper Command1 = new VisualStyleHelper(6145);
        public static readonly VisualStyleHelper Command2 = new VisualStyleHelper(6146);
        public static readonly VisualStyleHelper Command3 = new VisualStyleHelper(6147);
        public ExplorerCommands()
        {
        }
    }

    /// <summary>
    /// BaseValue 6400 with fourteen groups of values and thirty-seven commands.
    /// </summary>
    internal class TaskBarCommands
    {
        private const int BaseValue = 6400;
        /// <summary>
        /// Group 1 holds 1 and 2, groups 2 to 4 hold 1 to 3, and groups 5 to 14 hold 1 to 4. Every
        /// group reuses the same numbers, so only the constant's name identifies its group.
        /// </summary>
        public const int Group1Value1 = 1;
        public const int Group1Value2 = 2;
        public const int Group2Value1 = 1;
        public const int Group2Value2 = 2;
        public const int Group2Value3 = 3;
        public const int Group3Value1 = 1;
        public const int Group3Value2 = 2;
        public const int Group3Value3 = 3;
        public const int Group4Value1 = 1;
        public const int Group4Value2 = 2;
        public const int Group4Value3 = 3;
        public const int Group5Value1 = 1;
        public const int Group5Value2 = 2;
        public const int Group5Value3 = 3;
        public const int Group5Value4 = 4;
        public const int Group6Value1 = 1;
        public const int Group6Value2 = 2;
        public const int Group6Value3 = 3;
        public const int Group6Value4 = 4;
        public const int Group7Value1 = 1;
        public const int Group7Value2 = 2;
        public const int Group7Value3 = 3;
        public const int Group7Value4 = 4;
        public const int Group8Value1 = 1;
        public const int Group8Value2 = 2;
        public const int Group8Value3 = 3;
        public const int Group8Value4 = 4;
        public const int Group9Value1 = 1;
        public const int Group9Value2 = 2;
        public const int Group9Value3 = 3;
        public const int Group9Value4 = 4;
        public const int Group10Value1 = 1;
        public const int Group10Value2 = 2;
        public const int Group10Value3 = 3;
        public const int Group10Value4 = 4;
        public const int Group11Value1 = 1;
        public const int Group11Value2 = 2;
        public const int Group11Value3 = 3;
        public const int Group11Value4 = 4;
        public const int Group12Value1 = 1;
        public const int Group12Value2 = 2;
        public const int Group12Value3 = 3;
        public const int Group12Value4 = 4;
        public const int Group13Value1 = 1;
        public const int Group13Value2 = 2;
        public const int Group13Value3 = 3;
        public const int Group13Value4 = 4;
        public const int Group14Value1 = 1;
        public const int Group14Value2 = 2;
        public const int Group14Value3 = 3;
        public const int Group14Value4 = 4;
        /// <summary>
        /// The nth command is 6400 plus n, so Command20 is 6420 and Command37 is 6437.
        /// </summary>
        public static readonly VisualStyleHelper Command1 = new VisualStyleHelper(6401);
        public static readonly VisualStyleHelper Command2 = new VisualStyleHelper(6402);
        public static readonly VisualStyleHelper Command3 = new VisualStyleHelper(6403);
        public static readonly VisualStyleHelper Command4 = new VisualStyleHelper(6404);
        public static readonly VisualStyleHelper Command5 = new VisualStyleHelper(6405);
        public static readonly VisualStyleHelper Command6 = new VisualStyleHelper(6406);
        public static readonly VisualStyleHelper Command7 = new VisualStyleHelper(6407);
        public static readonly VisualStyleHelper Command8 = new VisualStyleHelper(6408);
        public static readonly VisualStyleHelper Command9 = new VisualStyleHelper(6409);
        public static readonly VisualStyleHelper Command10 = new VisualStyleHelper(6410);
        public static readonly VisualStyleHelper Command11 = new VisualStyleHelper(6411);
        public static readonly VisualStyleHelper Command12 = new VisualStyleHelper(6412);
        public static readonly VisualStyleHelper Command13 = new VisualStyleHelper(6413);
        public static readonly VisualStyleHelper Command14 = new VisualStyleHelper(6414);
        public static readonly VisualStyleHelper Command15 = new VisualStyleHelper(6415);
        public static readonly VisualStyleHelper Command16 = new VisualStyleHelper(6416);
        public static readonly VisualStyleHelper Command17 = new VisualStyleHelper(6417);
        public static readonly VisualStyleHelper Command18 = new VisualStyleHelper(6418);
        public static readonly VisualStyleHelper Command19 = new VisualStyleHelper(6419);
        public static readonly VisualStyleHelper Command20 = new VisualStyleHelper(6420);
        public static readonly VisualStyleHelper Command21 = new VisualStyleHelper(6421);
        public static readonly VisualStyleHelper Command22 = new VisualStyleHelper(6422);
        public static readonly VisualStyleHelper Command23 = new VisualStyleHelper(6423);
        public static readonly VisualStyleHelper Command24 = new VisualStyleHelper(6424);
        public static readonly VisualStyleHelper Command25 = new VisualStyleHelper(6425);
        public static readonly VisualStyleHelper Command26 = new VisualStyleHelper(6426);
        public static readonly VisualStyleHelper Command27 = new VisualStyleHelper(6427);
        public static readonly VisualStyleHelper Command28 = new VisualStyleHelper(6428);
        public static readonly VisualStyleHelper Command29 = new VisualStyleHelper(6429);
        public static readonly VisualStyleHelper Command30 = new VisualStyleHelper(6430);
        public static readonly VisualStyleHelper Command31 = new VisualStyleHelper(6431);
        public static readonly VisualStyleHelper Command32 = new VisualStyleHelper(6432);
        public static readonly VisualStyleHelper Command33 = new VisualStyleHelper(6433);
        public static readonly VisualStyleHelper Command34 = new VisualStyleHelper(6434);
        public static readonly VisualStyleHelper Command35 = new VisualStyleHelper(6435);
        public static readonly VisualStyleHelper Command36 = new VisualStyleHelper(6436);
        public static readonly VisualStyleHelper Command37 = new VisualStyleHelper(6437);
        public TaskBarCommands()
        {
        }
    }

    /// <summary>
    /// BaseValue 6656 with three groups of values and three commands.
    /// </summary>
    internal class TrayCommands
    {
        private const int BaseValue = 6656;
        /// <summary>
        /// Group 1 runs from 1 to 3, and groups 2 and 3 run from 1 to 4, with the same numbers
        /// reused across groups.
        /// </summary>
        public const int Group1Value1 = 1;
        public const int Group1Value2 = 2;
        public const int Group1Value3 = 3;
        public const int Group2Value1 = 1;
        public const int Group2Value2 = 2;
        public const int Group2Value3 = 3;
        public const int Group2Value4 = 4;
        public const int Group3Value1 = 1;
        public const int Group3Value2 = 2;
        public const int Group3Value3 = 3;
        public const int Group3Value4 = 4;
        /// <summary>
        /// Commands 6657 to 6659 are BaseValue plus 1 to 3, kept as literals rather than computed
        /// from it.
        /// </summary>
        public static readonly VisualStyleHelper Command1 = new VisualStyleHelper(6657);
        public static readonly VisualStyleHelper Command2 = new VisualStyleHelper(6658);
        public static readonly VisualStyleHelper Command3 = new VisualStyleHelper(6659);
        public TrayCommands()
        {
        }
    }

    /// <summary>
    /// Sealed holder of string constants. Each value is the constant's name with the Class suffix
    /// dropped, except that PlacesBarClass holds "Placesbar" with a lowercase b.
    /// </summary>
    internal sealed class WindowClassNames
    {
        /// <summary>
        /// Several names come in variants that differ only by suffix, such as TrayNotifyHoriz,
        /// TrayNotifyVert and TrayNotifyVertOpen, so the exact constant has to be chosen.
        /// </summary>
        public const string ExplorerBarClass = "ExplorerBar";
        public const string PlacesBarClass = "Placesbar";
        public const string StartClass = "Start";
        public const string StartMenuClass = "StartMenu";
        public const string TaskBandClass = "TaskBand";
        public const string TaskBandGroupMenuClass = "TaskBandGroupMenu";
        public const string TaskBandVertClass = "TaskBandVert";
        public const string TaskBarClass = "TaskBar";
        public const string TaskBarVertClass = "TaskBarVert";
        public const string TrayNotifyClass = "TrayNotify";
        public const string TrayNotifyHorizClass = "TrayNotifyHoriz";
        public const string TrayNotifyHorizOpenClass = "TrayNotifyHorizOpen";
        public const string TrayNotifyVertClass = "TrayNotifyVert";
        public const string TrayNotifyVertOpenClass = "TrayNotifyVertOpen";
        public const string ShellClass = "Shell";
        /// <summary>
        /// Empty constructor; with only const fields, an instance carries nothing.
        /// </summary>
        public WindowClassNames()
        {
        }
    }

}
