using System;
using CalroNor;

namespace CalroNorExample
{
    /// <summary>
    /// Does what a page's script does with the control: open, capture, read the template.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string enrollId = args.Length > 0 ? args[0] : "1";
            IAxTest control = new CalroNorCls();
            Console.WriteLine("OpenDevice: " + control.OpenDevice());
            Console.WriteLine("CaptureFingerPrint: " + control.CaptureFingerPrint(enrollId));
            Console.WriteLine("CaptureTemplate: " + control.CaptureTemplate(enrollId));
        }
    }
}
