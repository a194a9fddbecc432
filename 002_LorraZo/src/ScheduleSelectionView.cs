namespace LorraZo
{
    /// <summary>
    /// The calendar view kept in the preference "ScheduleSelectionView"; Day is 0, as HomeSchedules.xaml starts.
    /// </summary>
    public enum ScheduleSelectionView
    {
        Day,
        Week,
        Month
    }
}
