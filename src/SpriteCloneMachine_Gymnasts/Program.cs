/*
 * Runs the gymnasts panel form in a Windows Forms message loop.
 */
using System;
using System.Windows.Forms;

namespace SpriteCloneMachine_Gymnasts {
    static class Program {
        [STAThread]
        static void Main() {
            Application.Run(new formSpriteCloneMachine_Gymnasts());
        }
    }
}
