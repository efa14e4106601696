using System.Windows.Forms;

namespace 猫娘
{
    // SKELETON: to be written (issue 8)
    public class PetWindow : Form
    {
    }
}
