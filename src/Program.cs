using System;
using System.Windows.Forms;

namespace BigMassMailer
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new Mailer());
		}
	}
}
