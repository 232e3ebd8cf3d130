namespace softphone.Sources.Supervision
{
    /// <summary>
    /// Le modèle d'une liste à filtrer et trier : le texte du filtre, la colonne de tri ("0" la première) et son sens.
    /// </summary>
    public abstract class TabControlDirectoryModel
    {
        /// <summary>
        /// Starts as an empty string rather than null, so the filter text is never null until
        /// something assigns null.
        /// </summary>
        public string Filter { get; set; } = "";

        /// <summary>
        /// The column is held as text, not as a number; it starts on the first column.
        /// </summary>
        public string SortColumn { get; set; } = "0";

        public bool SortReversed { get; set; }
    }

    /// <summary>
    /// Le modèle d'une liste d'attente (file ou parking).
    /// </summary>
    public abstract class TabControlWait : TabControlDirectoryModel
    {
    }

    /// <summary>
    /// Une ligne administrée, telle que la liste des lignes administrées la montre.
    /// </summary>
    public class ListItemDataAdministratedLine
    {
        public string LastName { get; set; }
        public string GivenName { get; set; }
        public string S164_OR_E164 { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string Group { get; set; }
        public string Location { get; set; }
    }
}
