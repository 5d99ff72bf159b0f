namespace Inventory
{
    /// <summary>
    /// Chooses how the tag memory is read and interpreted.
    /// </summary>
    public enum DmMode
    {
        /// <summary>
        /// Серийный номер
        /// </summary>
        Sn = 0,
        /// <summary>
        /// Полный DataMatrix код
        /// </summary>
        FullDm,
        /// <summary>
        /// Сокращенный DataMatrix код, в нем нет номера комплекта (требование ФГУП)
        /// </summary>
        ShortDm,

        /// <summary>
        /// Спец. режим специфический для каждой библиотеки, для получения кретерия для работы инвентаризации и т.д.
        /// </summary>
        SpecDm
    };
}
