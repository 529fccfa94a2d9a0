/*
 * A WPF page for setting up an RFID card: the user picks a card type and edits its fields, then
 * the page packs them into an 8-byte block and asks the device layer to write it to a chosen RFID
 * module. It can also request a read from the module and unpack the reply into the same fields.
 * Two-way bindings tie every control to one shared RFIDProperty instance, so changes from either
 * side show up in the other. Validation errors on the text boxes are shown as tooltips, and any
 * error in a visible box stops a save. Card-type selection decides which payload rows are shown,
 * and which payload bytes are written or read.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Resources;
using PelsaNoAssistant;

namespace RaltaNia.RefereeSys_Pages
{
    /// <summary>
    /// RefereeSetPage.xaml 的交互逻辑
    /// </summary>
    public partial class RefereeSetPage : Page
    {
        /// <summary>
        /// Must be set by the caller before BtnRead or BtnSave runs, because both read ModuleType,
        /// ModuleId and Robot from it without a null check.
        /// </summary>
        public ModuleItem RFIDModuleItem = null;
        /// <summary>
        /// The single data model behind the page: the bindings write into it from the controls,
        /// OnRFIDReadEvent fills it from a card read, and BtnSave packs it into bytes.
        /// </summary>
        private RFIDProperty m_RFIDProperties = new RFIDProperty();
        /// <summary>
        /// Index order matters: DynamicBindInit attaches validation rules and controls to these
        /// bindings by fixed index, so reordering the entries would move rules onto the wrong
        /// fields.
        /// </summary>
        private Binding [] m_Bindings = new Binding[12];
        public RefereeSetPage()
        {
            // The named controls must exist before DynamicBindInit attaches handlers and bindings
            // to them.
            InitializeComponent();
            DynamicBindInit();

            // Set after the bindings exist, so the value also flows through the SelectedIndex
            // binding (two-way by default) into CardTypeProperty.
            comboBox_CardType.SelectedIndex = 1;    //加血
        }


        /// <summary>
        /// Pairs with the registration in OnLoaded, so the page only hands read results to the
        /// model while it is in the visual tree.
        /// </summary>
        private void OnUnLoaded(Object sender, RoutedEventArgs e)
        {
            MainThreadEventCenter.Instance.RemoveEvent((int)MsgIDDataCollect.RFIDReadEvent);
        }
        private void OnLoaded(Object sender, RoutedEventArgs e)
        {
            // Read replies come in through the main-thread event center, so OnRFIDReadEvent can
            // update the bound model, and through it the controls, directly.
            MainThreadEventCenter.Instance.AddEvent((int)MsgIDDataCollect.RFIDReadEvent, new Action<RFIDReadInfoEvent>(OnRFIDReadEvent));
        }
        /// <summary>
        /// Builds the twelve bindings in code, all with the shared model as source, then adds range
        /// rules, error handlers and finally attaches each binding to its control.
        /// </summary>
        private void DynamicBindInit()
        {
            //绑定
            m_Bindings[0] = new Binding("CardTypeProperty"){Source=m_RFIDProperties, 
                            UpdateSourceTrigger=UpdateSourceTrigger.Default, NotifyOnValidationError=true};
            // With UpdateSourceTrigger.Default a TextBox.Text binding pushes to the model when the
            // box loses focus, while a ComboBox.SelectedIndex binding pushes on each selection
            // change.
            m_Bindings[1] = new Binding("WitchSideProperty") { Source = m_RFIDProperties, 
                            UpdateSourceTrigger = UpdateSourceTrigger.Default, NotifyOnValidationError = true };
            m_Bindings[2] = new Binding("DuringTimeProperty") { Source = m_RFIDProperties, 
                            UpdateSourceTrigger = UpdateSourceTrigger.Default, NotifyOnValidationError = true };
            m_Bindings[3] = new Binding("AddBloodSpeedProperty") { Source = m_RFIDProperties, 
                            UpdateSourceTrigger = UpdateSourceTrigger.Default, NotifyOnValidationError = true };
            m_Bindings[4] = new Binding("AddBloodLevelProperty") { Source = m_RFIDProperties, 
                            UpdateSourceTrigger = UpdateSourceTrigger.Default, NotifyOnValidationError = true };
            m_Bindings[5] = new Binding("AttackTimesProperty") { Source = m_RFIDProperties, 
                            UpdateSourceTrigger = UpdateSourceTrigger.Default, NotifyOnValidationError = true };
            m_Bindings[6] = new Binding("DefendenceProperty") { Source = m_RFIDProperties, 
                            UpdateSourceTrigger = UpdateSourceTrigger.Default, NotifyOnValidationError = true };
            m_Bindings[7] = new Binding("PowerLevelProperty") { Source = m_RFIDProperties,
                            UpdateSourceTrigger = UpdateSourceTrigger.Default, NotifyOnValidationError = true };
            m_Bindings[8] = new Binding("EnergyProperty") { Source = m_RFIDProperties, 
                            UpdateSourceTrigger = UpdateSourceTrigger.Default, NotifyOnValidationError = true };
            m_Bindings[9] = new Binding("ShootSpeedLevelProperty") { Source = m_RFIDProperties, 
                            UpdateSourceTrigger = UpdateSourceTrigger.Default, NotifyOnValidationError = true };
            m_Bindings[10] = new Binding("ShootFreqLevelProperty") { Source = m_RFIDProperties, 
                            UpdateSourceTrigger = UpdateSourceTrigger.Default, NotifyOnValidationError = true };
            m_Bindings[11] = new Binding("FuncCardProperty") { Source = m_RFIDProperties, 
                            UpdateSourceTrigger = UpdateSourceTrigger.Default, NotifyOnValidationError = true };

            // Rules go only on the attack, defence, shoot-speed and shoot-frequency fields
            // (indices 5, 6, 9, 10); the other text fields rely on conversion to their property
            // type alone.
            m_Bindings[5].ValidationRules.Add(new RangeValidationBFloat());
            m_Bindings[6].ValidationRules.Add(new RangeValidation0_100());
            m_Bindings[9].ValidationRules.Add(new RangeValidationUFloat());
            m_Bindings[10].ValidationRules.Add(new RangeValidationUFloat());
            //错误处理
            this.textBox_DuringTime.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            // Validation.ErrorEvent is only raised for bindings that set NotifyOnValidationError,
            // which all twelve bindings above do.
            this.textBox_AddBloodSpeed.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            this.textBox_BloodUpLevel.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            this.textBox_AttackTimes.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            this.textBox_DefendPercent.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            this.textBox_EnergyLevel.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            this.textBox_Energy.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            this.textBox_ShootSpeedLevel.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));
            this.textBox_FreqLevel.AddHandler(Validation.ErrorEvent, new RoutedEventHandler(ValidatiomError));

            // Bindings are attached after the rules and handlers are in place, so a failed first
            // conversion is already reported.
            BindingOperations.SetBinding(comboBox_CardType, ComboBox.SelectedIndexProperty,
                            m_Bindings[0]);
            BindingOperations.SetBinding(comboBox_WitchSide, ComboBox.SelectedIndexProperty,
                            m_Bindings[1]);
            BindingOperations.SetBinding(textBox_DuringTime, TextBox.TextProperty,
                            m_Bindings[2]);
            BindingOperations.SetBinding(textBox_AddBloodSpeed, TextBox.TextProperty,
                            m_Bindings[3]);
            BindingOperations.SetBinding(textBox_BloodUpLevel, TextBox.TextProperty,
                            m_Bindings[4]);
            BindingOperations.SetBinding(textBox_AttackTimes, TextBox.TextProperty,
                            m_Bindings[5]);
            BindingOperations.SetBinding(textBox_DefendPercent, TextBox.TextProperty,
                            m_Bindings[6]);
            BindingOperations.SetBinding(textBox_EnergyLevel, TextBox.TextProperty,
                            m_Bindings[7]);
            BindingOperations.SetBinding(textBox_Energy, TextBox.TextProperty,
                            m_Bindings[8]);
            BindingOperations.SetBinding(textBox_ShootSpeedLevel, TextBox.TextProperty,
                            m_Bindings[9]);
            BindingOperations.SetBinding(textBox_FreqLevel, TextBox.TextProperty,
                            m_Bindings[10]);
            BindingOperations.SetBinding(Combox_FuncCard, ComboBox.SelectedIndexProperty,
                            m_Bindings[11]);
        }
        /// <summary>
        /// Handles the routed Validation.Error event for each text box that registered it, copying
        /// the first error message into that box's tooltip.
        /// </summary>
        private void ValidatiomError(object sender, RoutedEventArgs e)
        {
             TextBox textbox = sender as TextBox;
             // Logs on every raise, and WPF raises this event both when an error is added and when
             // it is removed.
             Shell.WriteLine((int)ShowInfoType.INF_ERROR, "ERROR Valivation");
             // On the removal raise the error list may be empty, so indexing [0] without this
             // check would throw.
             if (Validation.GetErrors(textbox).Count > 0)
             {
                 textbox.ToolTip = Validation.GetErrors(textbox)[0].ErrorContent.ToString();
             }

        }
        /// <summary>
        /// Builds the module and robot descriptors from RFIDModuleItem and asks the device manager
        /// for a read; the reply comes back later as an RFIDReadEvent handled by OnRFIDReadEvent.
        /// </summary>
        private void BtnRead(object sender, RoutedEventArgs e)
        {
            module_property_t tomodule;
            tomodule.type =RFIDModuleItem.ModuleType;
            tomodule.id = RFIDModuleItem.ModuleId;
            CRobot_property_t torobot = new CRobot_property_t();
            torobot.type = RFIDModuleItem.Robot.type;
            torobot.id = RFIDModuleItem.Robot.id;
            // The device key is derived from module type and id, so a read or write goes to that
            // module's entry.
            string key = DeviceKeys.GetKeyTypeName(RFIDModuleItem.ModuleType,
                                                   RFIDModuleItem.ModuleId);
            DeviceManager.Instance.RFID_Read_Req(key, tomodule, torobot);
        }
        /// <summary>
        /// Checks for input errors first, then packs the model into 8 bytes and sends a write
        /// request to the selected module.
        /// </summary>
        private void BtnSave(object sender, RoutedEventArgs e)
        {
            foreach (var v in BoxGrid.Children)
            {
                // Exact type comparison matches only plain TextBox children, so combo boxes and
                // anything derived from TextBox are not checked.
                if (v.GetType() == typeof(TextBox))
                {
                    var textBox = v as TextBox;
                    // Only visible boxes count, so a leftover error in a field hidden for the
                    // current card type does not block the save.
                    if(textBox.IsVisible ==true)
                        if (Validation.GetErrors(textBox).Count > 0)
                        {
                            Shell.WriteLine((int)ShowInfoType.INF_ERROR, "TextBox input has err.");
                            // Returns before anything is packed or sent, so no partial write
                            // happens.
                            return ;
                        }
                }
            }
            //保存文件
            module_property_t tomodule;
            tomodule.type = RFIDModuleItem.ModuleType;
            tomodule.id = RFIDModuleItem.ModuleId;
            CRobot_property_t torobot = new CRobot_property_t();
            torobot.type = RFIDModuleItem.Robot.type;
            torobot.id = RFIDModuleItem.Robot.id;


            // Layout: byte 0 holds card type and side, bytes 1 and 2 the duration, and bytes 3 to
            // 7 a payload chosen by card type; payload bytes that a type does not set stay zero.
            byte[] data = new byte[8];     //卡类型 通过标志 持续时间 切换类型 切换持续时间             
            data[0] = (byte)(m_RFIDProperties.CardTypeProperty  ); 
            // Masking with 0xdf clears only bit 0x20; the side is then shifted into bits 6 and 7,
            // e.g. type 1 with side 2 gives 0x01 | 0x80 = 0x81.
            data[0] = (byte)(data[0] & 0xdf);
            byte side = (byte)(m_RFIDProperties.WitchSideProperty <<6);
            data[0] = (byte)(data[0] | side);
            // Duration takes two bytes at offsets 1 and 2, in the byte order that
            // Utility.StrcutToBytes produces.
            Array.Copy(Utility.StrcutToBytes(m_RFIDProperties.DuringTimeProperty), 0, data, 1, 2);
            if (m_RFIDProperties.CardTypeProperty == (int)RFIDCardType.BLOODCARD)
            {
                // Blood card uses four payload bytes: speed at bytes 3 and 4, level at bytes 5 and
                // 6.
                Array.Copy(Utility.StrcutToBytes(m_RFIDProperties.AddBloodSpeedProperty), 0, data, 3, 2);
                Array.Copy(Utility.StrcutToBytes(m_RFIDProperties.AddBloodLevelProperty), 0, data, 5, 2);
            }
            else if (m_RFIDProperties.CardTypeProperty == (int)RFIDCardType.ATTACKCARD)
            {
                // Stored as tenths in one byte: 1.5 becomes 15, and OnRFIDReadEvent divides by 10
                // to give back 1.5.
                data[3] = (byte)(m_RFIDProperties.AttackTimesProperty*10);
            }
            else if (m_RFIDProperties.CardTypeProperty == (int)RFIDCardType.DEFENDCARD)
            {
                // Defence, power and energy are already bytes and go to the card unscaled.
                data[3] = m_RFIDProperties.DefendenceProperty;
            }
            else if (m_RFIDProperties.CardTypeProperty == (int)RFIDCardType.POWERCARD)
            {
                data[3] = m_RFIDProperties.PowerLevelProperty;
                data[4] = m_RFIDProperties.EnergyProperty;
            }
            else if (m_RFIDProperties.CardTypeProperty == (int)RFIDCardType.SHOOTSPEEDCARD)
            {
                // Scaled by 10 and cast to UInt16 before packing, e.g. 2.5 becomes 25 in bytes 3
                // and 4; any digits past the first decimal are truncated by the cast.
                Array.Copy(Utility.StrcutToBytes((UInt16)(m_RFIDProperties.ShootSpeedLevelProperty*10)), 0, data, 3, 2);
            }
            else if (m_RFIDProperties.CardTypeProperty == (int)RFIDCardType.SHOOTFREQCARD)
            {
                Array.Copy(Utility.StrcutToBytes((UInt16)(m_RFIDProperties.ShootFreqLevelProperty*10)), 0, data, 3, 2);
            }
            else if (m_RFIDProperties.CardTypeProperty == (int)RFIDCardType.FUNCTIONCARD)
            {
                // The function-card selection index is cast straight to one byte.
                data[3] = (byte)(m_RFIDProperties.FuncCardProperty);
            }

            string key = DeviceKeys.GetKeyTypeName(RFIDModuleItem.ModuleType,
                                                   RFIDModuleItem.ModuleId);
            // The write goes to the same key that BtnRead uses, so a save and a later read hit the
            // same module.
            DeviceManager.Instance.RFID_WRITE(key, tomodule, torobot, data);
        }
        private void BtnCancle(object sender, RoutedEventArgs e)
        {
            // Posts a navigation request back to the RFID page instead of navigating directly;
            // nothing is saved.
            MainThreadEventCenter.Instance.PostEvent(new NavigatePageEvent((int)MsgNavigatePage.MsgNavigateToRfidPage, null));
        }
        /// <summary>
        /// Keeps the visible payload rows in step with the card-type combo box.
        /// </summary>
        private void OnCardTypeSelected(object sender, SelectionChangedEventArgs e)
        {
            AllPropertyHide(this.comboBox_CardType.SelectedIndex);
        }
        /// <summary>
        /// Collapses every type-specific label and input, then shows only the rows for cardType, so
        /// switching types never leaves rows from the previous type visible.
        /// </summary>
        public  void AllPropertyHide(int cardType)
        {
            textBlock_AddBloodSpeed.Visibility = Visibility.Collapsed;
            textBox_AddBloodSpeed.Visibility = Visibility.Collapsed;

            textBlock_BloodUpLevel.Visibility = Visibility.Collapsed;
            textBox_BloodUpLevel.Visibility = Visibility.Collapsed;

            textBlock_AttackTimes.Visibility = Visibility.Collapsed;
            textBox_AttackTimes.Visibility = Visibility.Collapsed;

            textBlock_DefendPercent.Visibility = Visibility.Collapsed;
            textBox_DefendPercent.Visibility = Visibility.Collapsed;

            textBlock_EnergyLevel.Visibility = Visibility.Collapsed;
            textBox_EnergyLevel.Visibility = Visibility.Collapsed;
            textBlock_Energy.Visibility = Visibility.Collapsed;
            textBox_Energy.Visibility = Visibility.Collapsed;

            textBlock_ShootSpeedLevel.Visibility = Visibility.Collapsed;
            textBox_ShootSpeedLevel.Visibility = Visibility.Collapsed;

            textBlock_FreqLevel.Visibility = Visibility.Collapsed;
            textBox_FreqLevel.Visibility = Visibility.Collapsed;

            textBlock_FuncCard.Visibility = Visibility.Collapsed;
            Combox_FuncCard.Visibility = Visibility.Collapsed;

            // Cases use the raw combo-box index; index 0 or any value above 7 falls to default,
            // which logs an error and leaves every payload row hidden.
            switch (cardType)
            {
                case 1://加血
                    {
                        textBlock_AddBloodSpeed.Visibility = Visibility.Visible;
                        textBox_AddBloodSpeed.Visibility = Visibility.Visible;

                        textBlock_BloodUpLevel.Visibility = Visibility.Visible;
                        textBox_BloodUpLevel.Visibility = Visibility.Visible;                    
                        break;
                    }
                case 2://攻击提升
                    {
                        textBlock_AttackTimes.Visibility = Visibility.Visible;
                        textBox_AttackTimes.Visibility = Visibility.Visible;                    
                        break;
                    }
                case 3://防御发升
                    {
                        textBlock_DefendPercent.Visibility = Visibility.Visible;
                        textBox_DefendPercent.Visibility = Visibility.Visible;                    
                        break;
                    }
                case 4://能量恢复提升
                    {
                        textBlock_EnergyLevel.Visibility = Visibility.Visible;
                        textBox_EnergyLevel.Visibility = Visibility.Visible;
                        textBlock_Energy.Visibility = Visibility.Visible;
                        textBox_Energy.Visibility = Visibility.Visible;                    
                        break;
                    }
                case 5://枪口射速
                    {
                        textBlock_ShootSpeedLevel.Visibility = Visibility.Visible;
                        textBox_ShootSpeedLevel.Visibility = Visibility.Visible;                    
                        break;
                    }
                case 6://枪口频率
                    {
                        textBlock_FreqLevel.Visibility = Visibility.Visible;
                        textBox_FreqLevel.Visibility = Visibility.Visible;                    
                        break;
                    }
                case 7:
                    {
                        textBlock_FuncCard.Visibility = Visibility.Visible;
                        Combox_FuncCard.Visibility = Visibility.Visible;                    
                        break;
                    }
                default:
                    {
                        Shell.WriteLine((int)ShowInfoType.INF_ERROR, "卡组下拉菜单选择溢出");
                        break;
                    }
            }
        }
        /// <summary>
        /// Unpacks a card read into the model; because every setter raises PropertyChanged, the
        /// bound controls refresh at once.
        /// </summary>
        private void OnRFIDReadEvent(RFIDReadInfoEvent ev)
        {
            RFID_data_t info = ev.arryinfo;
            // The bit positions mirror BtnSave's packing, where the side was shifted into bit 6 of
            // the type byte.
            this.m_RFIDProperties.CardTypeProperty = Utility.BitFormOneByte(info.cardtype, 0, 4);
            this.m_RFIDProperties.WitchSideProperty = Utility.BitFormOneByte(info.cardtype, 6, 2);
            // Type, side and duration are assigned before the payload check, so a reply with a bad
            // payload still updates these three fields.
            this.m_RFIDProperties.DuringTimeProperty = info.duritiontime;
            // Five bytes match payload bytes 3 to 7 of the 8-byte block BtnSave writes; any other
            // length leaves the payload fields holding their previous values.
            if (info.property == null || info.property.Length != 5)
                return;

            if (this.m_RFIDProperties.CardTypeProperty == (int)RFIDCardType.BLOODCARD)
            {
                // Offsets 0 and 2 here match bytes 3 and 5 of the written block, where speed and
                // level were placed.
                this.m_RFIDProperties.AddBloodSpeedProperty = BitConverter.ToUInt16(info.property, 0);
                this.m_RFIDProperties.AddBloodLevelProperty = BitConverter.ToUInt16(info.property, 2);
            }
            else if (this.m_RFIDProperties.CardTypeProperty == (int)RFIDCardType.ATTACKCARD)
            {
                // Undoes the tenths scaling from BtnSave: a stored 15 becomes 1.5f.
                this.m_RFIDProperties.AttackTimesProperty = info.property[0]/10.0f;
            }
            else if (this.m_RFIDProperties.CardTypeProperty == (int)RFIDCardType.DEFENDCARD)
            {
                this.m_RFIDProperties.DefendenceProperty = info.property[0];
            }
            else if (this.m_RFIDProperties.CardTypeProperty == (int)RFIDCardType.POWERCARD)
            {
                this.m_RFIDProperties.PowerLevelProperty = info.property[0];
                this.m_RFIDProperties.EnergyProperty = info.property[1];
            }
            else if (this.m_RFIDProperties.CardTypeProperty == (int)RFIDCardType.SHOOTSPEEDCARD)
            {
                // Reads two bytes in the machine's byte order with BitConverter, then divides by
                // 10, so a stored 25 becomes 2.5f.
                ushort rec = BitConverter.ToUInt16(info.property, 0);
                this.m_RFIDProperties.ShootSpeedLevelProperty = rec/10.0f;
            }
            else if (this.m_RFIDProperties.CardTypeProperty == (int)RFIDCardType.SHOOTFREQCARD)
            {
                ushort rec = BitConverter.ToUInt16(info.property, 0);
                this.m_RFIDProperties.ShootFreqLevelProperty = rec/10.0f;
            }
            else if (this.m_RFIDProperties.CardTypeProperty == (int)RFIDCardType.FUNCTIONCARD)
            {
                // Fields of card types other than the one read are left as they were.
                this.m_RFIDProperties.FuncCardProperty = info.property[0];
            }
        }
    }

    /// <summary>
    /// Bindable model for the card fields; each public property wraps a private field and announces
    /// its change by name so WPF bindings refresh.
    /// </summary>
    public class RFIDProperty : INotifyPropertyChanged
    {
        private int CardType, Official, WicthSide;
        /// <summary>
        /// UInt16 fields take two bytes each in the packed block; byte fields take one.
        /// </summary>
        private UInt16 DuringTime,AddBloodSpeed,AddBloodLevel;
        private Single AttackTimes;
        private byte Defendence, PowerLevel, Energy;
        /// <summary>
        /// Single is used for values that travel scaled by 10 as whole numbers.
        /// </summary>
        private Single ShootSpeedLevel,ShootFreqLevel;
        private int FuncCard;
        
        /// <summary>
        /// Raised with the exact public property name, which must match the path strings used in
        /// DynamicBindInit for updates to reach the controls.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public int CardTypeProperty
        {
            get => CardType;
            // The setter raises PropertyChanged even when the new value equals the old one.
            set
            {
                CardType = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CardTypeProperty"));
            }
        }
        public int WitchSideProperty
        {
            get => WicthSide;
            set
            {
                WicthSide = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("WitchSideProperty"));
            }
        }

        /// <summary>
        /// Packed into bytes 1 and 2 for every card type.
        /// </summary>
        public UInt16 DuringTimeProperty
        {
            get => DuringTime;
            set
            {
                DuringTime = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("DuringTimeProperty"));
            }
        }

        public UInt16 AddBloodSpeedProperty
        {
            get => AddBloodSpeed;
            set
            {
                AddBloodSpeed = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("AddBloodSpeedProperty"));
            }
        }
        public UInt16 AddBloodLevelProperty
        {
            get => AddBloodLevel;
            set
            {
                AddBloodLevel = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("AddBloodLevelProperty"));
            }
        }
        public Single AttackTimesProperty
        {
            get => AttackTimes;
            set
            {
                AttackTimes = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("AttackTimesProperty"));
            }
        }
        public byte DefendenceProperty
        {
            get => Defendence;
            set
            {
                Defendence = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("DefendenceProperty"));
            }
        }
        public byte PowerLevelProperty
        {
            get => PowerLevel;
            set
            {
                PowerLevel = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("PowerLevelProperty"));
            }
        }
        public byte EnergyProperty
        {
            get => Energy;
            set
            {
                Energy = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("EnergyProperty"));
            }
        }
        public Single ShootSpeedLevelProperty
        {
            get => ShootSpeedLevel;
            set
            {
                ShootSpeedLevel = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ShootSpeedLevelProperty"));
            }
        }
        public Single ShootFreqLevelProperty
        {
            get => ShootFreqLevel;
            set
            {
                ShootFreqLevel = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ShootFreqLevelProperty"));
            }
        }
        public int FuncCardProperty
        {
            get => FuncCard;
            set
            {
                FuncCard = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("FuncCardProperty"));
            }
        }


    }
}
