/*
 * Lets the user choose one business type with radio buttons and returns it as an int.
 * NewRegisterPage reads it from its Frame when leaving this step and passes it to the
 * measurement-point page. The Next button does not navigate itself; it asks the enclosing
 * NewRegisterPage to advance its menu.
 */
using System.Windows;
using System.Windows.Controls;

namespace LumitesterSC
{
    public partial class SetBusinessTypePage : Page
    {
        /// <summary>
        /// The initial 1 holds until radioButton_Checked overwrites it.
        /// </summary>
        private int mSelectedBusinessType = 1;

        public SetBusinessTypePage()
        {
            InitializeComponent();
            this.radioButtonFood.IsChecked = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) { }

        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            ChangeParentListViewIndex();
        }

        private void ChangeParentListViewIndex()
        {
            // Walks up from this page to the hosting wizard; if none is found, Next does nothing.
            NewRegisterPage ancestor = (NewRegisterPage)Common.FindAncestor<NewRegisterPage>(this);
            if(ancestor != null)
            {
                ancestor.NavigateToNextPage();
            }
        }

        public int GetBusinessTypeRequest()
        {
            return mSelectedBusinessType;
        }

        private void radioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Chosen by control name, so if a name does not match a case, the previous value stays
            // in place.
            string radioButtonName = ((RadioButton)sender).Name;
            switch(radioButtonName)
            {
                case "radioButtonFood":
                    mSelectedBusinessType = (int)Common.BusinessType.Food;
                    break;

                case "radioButtonHospital":
                    mSelectedBusinessType = (int)Common.BusinessType.Hospital;
                    break;

                case "radioButtonKitchen":
                    mSelectedBusinessType = (int)Common.BusinessType.Kitchen;
                    break;

                case "radioButtonOther":
                    mSelectedBusinessType = (int)Common.BusinessType.Other;
                    break;

                default:
                    break;
            }
        }
    }
}
