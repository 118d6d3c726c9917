// The host program's part: start STM as the teacher (the state manager) or as a student,
// join a classroom, set a state, and print the events that arrive.
using System;
using System.Threading;
using STM;
using STM.Enums;
using STM.Events;
using STM.Objects;

class Program
{
    static int Main(string[] args)
    {
        bool bTeacher = args.Length > 0 && args[0] == "teacher";
        if (args.Length == 0 || (!bTeacher && args[0] != "student"))
        {
            Console.WriteLine("usage: Example.exe teacher|student [crossroad host:port] [seconds]");
            return 1;
        }
        string strCrossroad = args.Length > 1 ? args[1] : "";
        int iSeconds = args.Length > 2 ? int.Parse(args[2]) : 10;

        StateManager pManager = new StateManager();
        pManager.Initialize(null);
        IStateManager pStm = pManager.Interface;

        pStm.Events.eventLoginStatusChanged += s =>
        {
            Console.WriteLine("event: login status " + s);
            if (s == LoginStatus.CONNECTED)
                new Thread(() => StateManager.CommonOperationsX.JoinClassRoom("Classroom", null)).Start();
        };
        pStm.Events.eventConnected += (me, again) => Console.WriteLine("event: connected as " + me);
        pStm.Events.eventServerVersion += v => Console.WriteLine("event: server version " + v.Major + "." + v.Minor + "." + v.Build);
        pStm.Events.eventDisconnected += () => Console.WriteLine("event: disconnected");
        ICommonEvents pCommon = StateManager.CommonOperationsX.Events;
        pCommon.eventClassRoomChanged += (cr, op) =>
        {
            Console.WriteLine("event: classroom " + cr.Name + " " + op);
            IUser pMe = null;
            if (op == StateOperation.Set && pStm.WhoAmI(ref pMe) && !bTeacher)
            {
                PropertyBag pHand = new PropertyBag();
                pHand.SetProperty("Hand", "raised");
                StateManager.CommonOperationsX.SetState(cr, pMe, pHand);
            }
        };
        pCommon.eventUserListReceived += (cr, users) => Console.WriteLine("event: " + cr.Name + " has " + users.Count + " user(s)");
        pCommon.HookProperty("*", (cr, item, path, state, op) => Console.WriteLine("event: state " + path + " of " + item + " " + op));

        pStm.Connect(bTeacher ? UserType.Controller : UserType.idStudent, strCrossroad, "");
        Thread.Sleep(iSeconds * 1000);

        pStm.Shutdown();
        return 0;
    }
}
