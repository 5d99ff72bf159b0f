using System.ComponentModel;

namespace Inventory
{
    /// <summary>
    /// One book's tag: its serial, its DM identifier when used, its name, place and EAS state.
    /// </summary>
    public class TagInfo : INotifyPropertyChanged
    {
        private string realName = "";
        private bool? eas;

        public string Sn { get; set; }

        public string Dm { get; set; }

        public bool IsDmUsed { get; set; }

        public bool IsTempId { get; set; }

        public bool EasWasChanged { get; set; }

        public bool DmWasChanged { get; set; }

        public string Place { get; set; } = "";

        /// <summary>
        /// The book's identifier: the DM when it is used, else the serial.
        /// </summary>
        public string Id => IsDmUsed ? Dm : Sn;

        /// <summary>
        /// False only for a tag whose DM is used but could not be read.
        /// </summary>
        public bool IsDmOk => !IsDmUsed || !string.IsNullOrEmpty(Dm);

        /// <summary>
        /// The same name as RealName; the list shows RealName.
        /// </summary>
        public string Name
        {
            get => RealName;
            set => RealName = value;
        }

        public string RealName
        {
            get => realName;
            set
            {
                realName = value;
                OnPropertyChanged(nameof(RealName));
            }
        }

        public bool? Eas
        {
            get => eas;
            set
            {
                eas = value;
                OnPropertyChanged(nameof(Eas));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
