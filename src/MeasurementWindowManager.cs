namespace LumitesterSC
{
    /// <summary>
    /// Pages of MeasurementWindow.
    /// </summary>
    public class MeasurementWindowManager
    {
        /// <summary>
        /// The page MeasurementWindow shows; passed to SetTitle and OnNavigateToNextPage as int.
        /// </summary>
        public enum DisplayPage
        {
            UserInfoPage,
            MeasureGuidancePage,
            MeasurePage,
            MeasureReplayPage,
            ResultPage
        }
    }
}
