namespace softphone
{
    /// <summary>
    /// Etat de tri d'une colonne (SortCol).
    /// </summary>
    public enum StateCol { no_sort, ascending, descending }

    /// <summary>
    /// This is the callback SortCol receives, called with the column's new sort state.
    /// </summary>
    public delegate void sort_col(StateCol state);
}
