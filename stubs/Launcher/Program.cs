// Stand-in for the Ralmeto launcher, bundled by the installer as its payload: the real launcher
// can't be had here. Started, it only says what it is.
using System.Windows.Forms;

static class Program
{
    static void Main()
    {
        MessageBox.Show("Ralmeto stand-in launcher: the installer's payload in this build.", "Ralmeto");
    }
}
