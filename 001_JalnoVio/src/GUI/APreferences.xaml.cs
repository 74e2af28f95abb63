using JalnoVio.Authentication;

namespace JalnoVio.GUI
{
    /// <summary>
    /// Interaction logic for APreferences.xaml
    /// </summary>
    public partial class APreferences
    {
        public APreferences(User user)
        {
            InitializeComponent();
        }
    }
}
