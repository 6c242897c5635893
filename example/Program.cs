using System;
using SelsaRo.U8.Framework.Login.UI;
using SelsaRo.U8.Framework.LoginContext;

namespace Example
{
    /// <summary>
    /// A host program: signs a user in through the login dialog, enters a sub-system, then signs
    /// out. The argument is the sub-system id (GL by default).
    /// </summary>
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            string subId = args.Length > 0 ? args[0] : "GL";
            clsLogin login = new clsLogin();
            if (!login.login(subId))
            {
                Console.WriteLine("Not signed in: " + login.ErrDescript);
                return 1;
            }
            UserData info = login.GetLoginInfo();
            Console.WriteLine("User:    " + info.UserName + " (" + info.UserId + ")");
            Console.WriteLine("Account: [" + info.AccID + "] " + info.AccName);
            Console.WriteLine("Date:    " + info.operDate);
            Console.WriteLine("Token:   " + login.userToken);

            ProductContext context = login.SubLogin(subId);
            if (context == null)
                Console.WriteLine("Sub-system " + subId + " refused: " + login.ErrDescript);
            else
                Console.WriteLine("Sub-system " + subId + ", task " + context.calledContext.TaskID);

            login.ShutDown();
            return 0;
        }
    }
}
