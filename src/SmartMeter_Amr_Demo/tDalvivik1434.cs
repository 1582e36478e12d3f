/*
 * Holds a Checked flag and six text fields as a data-binding item. Each setter stores a value only
 * when it differs from the current one, then raises PropertyChanged with the property's name.
 * Bound views therefore refresh once per real change, and assigning an equal value raises nothing.
 */
using System;
using System.ComponentModel;

namespace SmartMeter_Amr_Demo
{
    public class tDalvivik1434:INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null test is needed because the event has no handlers until something subscribes;
        /// raising it then would throw.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        private bool _Checked;
        public bool Checked
        {
            // The name passed on must match the property name exactly, or bound views will not
            // pick up the change.
            set {
                if (_Checked != value)
                {
                    _Checked = value;
                    this.NotifyPropertyChanged("Checked");
                }
             }
            get {return _Checked ; }
        }
        private string _Addr;
        public string Addr
        {
            set {
                // For strings, != compares text, so assigning an equal but separate string raises
                // nothing. Null and empty are treated as different values.
                if (_Addr != value)
                {
                    _Addr = value;
                    this.NotifyPropertyChanged("Addr");
                } }
            get { return _Addr; }
        }
        private string _ID;
        public string ID
        {
            set
            {
                if (_ID != value)
                {
                    _ID = value;
                    this.NotifyPropertyChanged("ID");
                }
            }
            get { return _ID; }
        }
        private String _Baud;
        public String Baud
        {
            set {
                if (_Baud != value)
                {
                    _Baud = value;
                    this.NotifyPropertyChanged("Baud");
                } }
            get { return _Baud; }
        }
        private String _Man;
        public String Man
        {
            set
            {
                if (_Man != value)
                {
                    _Man = value;
                    this.NotifyPropertyChanged("Man");
                }
            }
            get { return _Man; }
        }
        private String _Version;
        public String Version
        {
            set
            {
                if (_Version != value)
                {
                    _Version = value;
                    this.NotifyPropertyChanged("Version");
                }
            }
            get { return _Version; }
        }
        private String _Medium;
        public String Medium
        {
            set
            {
                if (_Medium != value)
                {
                    _Medium = value;
                    this.NotifyPropertyChanged("Medium");
                }
            }
            get { return _Medium; }
        }
    }
}
