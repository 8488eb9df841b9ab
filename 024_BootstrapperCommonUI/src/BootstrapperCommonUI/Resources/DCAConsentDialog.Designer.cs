namespace BootstrapperCommonUI.Resources {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class DCAConsentDialog {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DCAConsentDialog() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BootstrapperCommonUI.Resources.DCAConsentDialog", typeof(DCAConsentDialog).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string acceptButton_Text {
            get {
                return ResourceManager.GetString("acceptButton.Text", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_bg {
            get {
                return ResourceManager.GetString("acceptButton.Text.bg", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_cs {
            get {
                return ResourceManager.GetString("acceptButton.Text.cs", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_da {
            get {
                return ResourceManager.GetString("acceptButton.Text.da", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_de {
            get {
                return ResourceManager.GetString("acceptButton.Text.de", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_el {
            get {
                return ResourceManager.GetString("acceptButton.Text.el", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_es {
            get {
                return ResourceManager.GetString("acceptButton.Text.es", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_et {
            get {
                return ResourceManager.GetString("acceptButton.Text.et", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_fi {
            get {
                return ResourceManager.GetString("acceptButton.Text.fi", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_fr {
            get {
                return ResourceManager.GetString("acceptButton.Text.fr", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_hr {
            get {
                return ResourceManager.GetString("acceptButton.Text.hr", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_hu {
            get {
                return ResourceManager.GetString("acceptButton.Text.hu", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_it {
            get {
                return ResourceManager.GetString("acceptButton.Text.it", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_ja {
            get {
                return ResourceManager.GetString("acceptButton.Text.ja", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_ko {
            get {
                return ResourceManager.GetString("acceptButton.Text.ko", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_nl {
            get {
                return ResourceManager.GetString("acceptButton.Text.nl", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_no {
            get {
                return ResourceManager.GetString("acceptButton.Text.no", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_pl {
            get {
                return ResourceManager.GetString("acceptButton.Text.pl", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_pt_BR {
            get {
                return ResourceManager.GetString("acceptButton.Text.pt-BR", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_pt_PT {
            get {
                return ResourceManager.GetString("acceptButton.Text.pt-PT", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_ro {
            get {
                return ResourceManager.GetString("acceptButton.Text.ro", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_ru {
            get {
                return ResourceManager.GetString("acceptButton.Text.ru", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_sk {
            get {
                return ResourceManager.GetString("acceptButton.Text.sk", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_sl {
            get {
                return ResourceManager.GetString("acceptButton.Text.sl", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_sv {
            get {
                return ResourceManager.GetString("acceptButton.Text.sv", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_th {
            get {
                return ResourceManager.GetString("acceptButton.Text.th", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_tr {
            get {
                return ResourceManager.GetString("acceptButton.Text.tr", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_zh_Hans {
            get {
                return ResourceManager.GetString("acceptButton.Text.zh-Hans", resourceCulture);
            }
        }
        
        public static string acceptButton_Text_zh_Hant {
            get {
                return ResourceManager.GetString("acceptButton.Text.zh-Hant", resourceCulture);
            }
        }
        
        public static string consentBox_Text {
            get {
                return ResourceManager.GetString("consentBox.Text", resourceCulture);
            }
        }
        
        public static string consentBox_Text_bg {
            get {
                return ResourceManager.GetString("consentBox.Text.bg", resourceCulture);
            }
        }
        
        public static string consentBox_Text_cs {
            get {
                return ResourceManager.GetString("consentBox.Text.cs", resourceCulture);
            }
        }
        
        public static string consentBox_Text_da {
            get {
                return ResourceManager.GetString("consentBox.Text.da", resourceCulture);
            }
        }
        
        public static string consentBox_Text_de {
            get {
                return ResourceManager.GetString("consentBox.Text.de", resourceCulture);
            }
        }
        
        public static string consentBox_Text_el {
            get {
                return ResourceManager.GetString("consentBox.Text.el", resourceCulture);
            }
        }
        
        public static string consentBox_Text_es {
            get {
                return ResourceManager.GetString("consentBox.Text.es", resourceCulture);
            }
        }
        
        public static string consentBox_Text_et {
            get {
                return ResourceManager.GetString("consentBox.Text.et", resourceCulture);
            }
        }
        
        public static string consentBox_Text_fi {
            get {
                return ResourceManager.GetString("consentBox.Text.fi", resourceCulture);
            }
        }
        
        public static string consentBox_Text_fr {
            get {
                return ResourceManager.GetString("consentBox.Text.fr", resourceCulture);
            }
        }
        
        public static string consentBox_Text_hr {
            get {
                return ResourceManager.GetString("consentBox.Text.hr", resourceCulture);
            }
        }
        
        public static string consentBox_Text_hu {
            get {
                return ResourceManager.GetString("consentBox.Text.hu", resourceCulture);
            }
        }
        
        public static string consentBox_Text_it {
            get {
                return ResourceManager.GetString("consentBox.Text.it", resourceCulture);
            }
        }
        
        public static string consentBox_Text_ja {
            get {
                return ResourceManager.GetString("consentBox.Text.ja", resourceCulture);
            }
        }
        
        public static string consentBox_Text_ko {
            get {
                return ResourceManager.GetString("consentBox.Text.ko", resourceCulture);
            }
        }
        
        public static string consentBox_Text_nl {
            get {
                return ResourceManager.GetString("consentBox.Text.nl", resourceCulture);
            }
        }
        
        public static string consentBox_Text_no {
            get {
                return ResourceManager.GetString("consentBox.Text.no", resourceCulture);
            }
        }
        
        public static string consentBox_Text_pl {
            get {
                return ResourceManager.GetString("consentBox.Text.pl", resourceCulture);
            }
        }
        
        public static string consentBox_Text_pt_BR {
            get {
                return ResourceManager.GetString("consentBox.Text.pt-BR", resourceCulture);
            }
        }
        
        public static string consentBox_Text_pt_PT {
            get {
                return ResourceManager.GetString("consentBox.Text.pt-PT", resourceCulture);
            }
        }
        
        public static string consentBox_Text_ro {
            get {
                return ResourceManager.GetString("consentBox.Text.ro", resourceCulture);
            }
        }
        
        public static string consentBox_Text_ru {
            get {
                return ResourceManager.GetString("consentBox.Text.ru", resourceCulture);
            }
        }
        
        public static string consentBox_Text_sk {
            get {
                return ResourceManager.GetString("consentBox.Text.sk", resourceCulture);
            }
        }
        
        public static string consentBox_Text_sl {
            get {
                return ResourceManager.GetString("consentBox.Text.sl", resourceCulture);
            }
        }
        
        public static string consentBox_Text_sv {
            get {
                return ResourceManager.GetString("consentBox.Text.sv", resourceCulture);
            }
        }
        
        public static string consentBox_Text_th {
            get {
                return ResourceManager.GetString("consentBox.Text.th", resourceCulture);
            }
        }
        
        public static string consentBox_Text_tr {
            get {
                return ResourceManager.GetString("consentBox.Text.tr", resourceCulture);
            }
        }
        
        public static string consentBox_Text_zh_Hans {
            get {
                return ResourceManager.GetString("consentBox.Text.zh-Hans", resourceCulture);
            }
        }
        
        public static string consentBox_Text_zh_Hant {
            get {
                return ResourceManager.GetString("consentBox.Text.zh-Hant", resourceCulture);
            }
        }
        
        public static string declineButton_Text {
            get {
                return ResourceManager.GetString("declineButton.Text", resourceCulture);
            }
        }
        
        public static string declineButton_Text_bg {
            get {
                return ResourceManager.GetString("declineButton.Text.bg", resourceCulture);
            }
        }
        
        public static string declineButton_Text_cs {
            get {
                return ResourceManager.GetString("declineButton.Text.cs", resourceCulture);
            }
        }
        
        public static string declineButton_Text_da {
            get {
                return ResourceManager.GetString("declineButton.Text.da", resourceCulture);
            }
        }
        
        public static string declineButton_Text_de {
            get {
                return ResourceManager.GetString("declineButton.Text.de", resourceCulture);
            }
        }
        
        public static string declineButton_Text_el {
            get {
                return ResourceManager.GetString("declineButton.Text.el", resourceCulture);
            }
        }
        
        public static string declineButton_Text_es {
            get {
                return ResourceManager.GetString("declineButton.Text.es", resourceCulture);
            }
        }
        
        public static string declineButton_Text_et {
            get {
                return ResourceManager.GetString("declineButton.Text.et", resourceCulture);
            }
        }
        
        public static string declineButton_Text_fi {
            get {
                return ResourceManager.GetString("declineButton.Text.fi", resourceCulture);
            }
        }
        
        public static string declineButton_Text_fr {
            get {
                return ResourceManager.GetString("declineButton.Text.fr", resourceCulture);
            }
        }
        
        public static string declineButton_Text_hr {
            get {
                return ResourceManager.GetString("declineButton.Text.hr", resourceCulture);
            }
        }
        
        public static string declineButton_Text_hu {
            get {
                return ResourceManager.GetString("declineButton.Text.hu", resourceCulture);
            }
        }
        
        public static string declineButton_Text_it {
            get {
                return ResourceManager.GetString("declineButton.Text.it", resourceCulture);
            }
        }
        
        public static string declineButton_Text_ja {
            get {
                return ResourceManager.GetString("declineButton.Text.ja", resourceCulture);
            }
        }
        
        public static string declineButton_Text_ko {
            get {
                return ResourceManager.GetString("declineButton.Text.ko", resourceCulture);
            }
        }
        
        public static string declineButton_Text_nl {
            get {
                return ResourceManager.GetString("declineButton.Text.nl", resourceCulture);
            }
        }
        
        public static string declineButton_Text_no {
            get {
                return ResourceManager.GetString("declineButton.Text.no", resourceCulture);
            }
        }
        
        public static string declineButton_Text_pl {
            get {
                return ResourceManager.GetString("declineButton.Text.pl", resourceCulture);
            }
        }
        
        public static string declineButton_Text_pt_BR {
            get {
                return ResourceManager.GetString("declineButton.Text.pt-BR", resourceCulture);
            }
        }
        
        public static string declineButton_Text_pt_PT {
            get {
                return ResourceManager.GetString("declineButton.Text.pt-PT", resourceCulture);
            }
        }
        
        public static string declineButton_Text_ro {
            get {
                return ResourceManager.GetString("declineButton.Text.ro", resourceCulture);
            }
        }
        
        public static string declineButton_Text_ru {
            get {
                return ResourceManager.GetString("declineButton.Text.ru", resourceCulture);
            }
        }
        
        public static string declineButton_Text_sk {
            get {
                return ResourceManager.GetString("declineButton.Text.sk", resourceCulture);
            }
        }
        
        public static string declineButton_Text_sl {
            get {
                return ResourceManager.GetString("declineButton.Text.sl", resourceCulture);
            }
        }
        
        public static string declineButton_Text_sv {
            get {
                return ResourceManager.GetString("declineButton.Text.sv", resourceCulture);
            }
        }
        
        public static string declineButton_Text_th {
            get {
                return ResourceManager.GetString("declineButton.Text.th", resourceCulture);
            }
        }
        
        public static string declineButton_Text_tr {
            get {
                return ResourceManager.GetString("declineButton.Text.tr", resourceCulture);
            }
        }
        
        public static string declineButton_Text_zh_Hans {
            get {
                return ResourceManager.GetString("declineButton.Text.zh-Hans", resourceCulture);
            }
        }
        
        public static string declineButton_Text_zh_Hant {
            get {
                return ResourceManager.GetString("declineButton.Text.zh-Hant", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_bg {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.bg", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_cs {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.cs", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_da {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.da", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_de {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.de", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_el {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.el", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_es {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.es", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_et {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.et", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_fi {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.fi", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_fr {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.fr", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_hr {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.hr", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_hu {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.hu", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_it {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.it", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_ja {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.ja", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_ko {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.ko", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_nl {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.nl", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_no {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.no", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_pl {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.pl", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_pt_BR {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.pt-BR", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_pt_PT {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.pt-PT", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_ro {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.ro", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_ru {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.ru", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_sk {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.sk", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_sl {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.sl", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_sv {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.sv", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_th {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.th", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_tr {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.tr", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_zh_Hans {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.zh-Hans", resourceCulture);
            }
        }
        
        public static string expandedConsentBox_Text_zh_Hant {
            get {
                return ResourceManager.GetString("expandedConsentBox.Text.zh-Hant", resourceCulture);
            }
        }
        
        public static string headerLabel_Text {
            get {
                return ResourceManager.GetString("headerLabel.Text", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_bg {
            get {
                return ResourceManager.GetString("headerLabel.Text.bg", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_cs {
            get {
                return ResourceManager.GetString("headerLabel.Text.cs", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_da {
            get {
                return ResourceManager.GetString("headerLabel.Text.da", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_de {
            get {
                return ResourceManager.GetString("headerLabel.Text.de", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_el {
            get {
                return ResourceManager.GetString("headerLabel.Text.el", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_es {
            get {
                return ResourceManager.GetString("headerLabel.Text.es", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_et {
            get {
                return ResourceManager.GetString("headerLabel.Text.et", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_fi {
            get {
                return ResourceManager.GetString("headerLabel.Text.fi", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_fr {
            get {
                return ResourceManager.GetString("headerLabel.Text.fr", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_hr {
            get {
                return ResourceManager.GetString("headerLabel.Text.hr", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_hu {
            get {
                return ResourceManager.GetString("headerLabel.Text.hu", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_it {
            get {
                return ResourceManager.GetString("headerLabel.Text.it", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_ja {
            get {
                return ResourceManager.GetString("headerLabel.Text.ja", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_ko {
            get {
                return ResourceManager.GetString("headerLabel.Text.ko", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_nl {
            get {
                return ResourceManager.GetString("headerLabel.Text.nl", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_no {
            get {
                return ResourceManager.GetString("headerLabel.Text.no", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_pl {
            get {
                return ResourceManager.GetString("headerLabel.Text.pl", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_pt_BR {
            get {
                return ResourceManager.GetString("headerLabel.Text.pt-BR", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_pt_PT {
            get {
                return ResourceManager.GetString("headerLabel.Text.pt-PT", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_ro {
            get {
                return ResourceManager.GetString("headerLabel.Text.ro", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_ru {
            get {
                return ResourceManager.GetString("headerLabel.Text.ru", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_sk {
            get {
                return ResourceManager.GetString("headerLabel.Text.sk", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_sl {
            get {
                return ResourceManager.GetString("headerLabel.Text.sl", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_sv {
            get {
                return ResourceManager.GetString("headerLabel.Text.sv", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_th {
            get {
                return ResourceManager.GetString("headerLabel.Text.th", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_tr {
            get {
                return ResourceManager.GetString("headerLabel.Text.tr", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_zh_Hans {
            get {
                return ResourceManager.GetString("headerLabel.Text.zh-Hans", resourceCulture);
            }
        }
        
        public static string headerLabel_Text_zh_Hant {
            get {
                return ResourceManager.GetString("headerLabel.Text.zh-Hant", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_bg {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.bg", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_cs {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.cs", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_da {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.da", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_de {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.de", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_el {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.el", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_es {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.es", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_et {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.et", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_fi {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.fi", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_fr {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.fr", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_hr {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.hr", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_hu {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.hu", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_it {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.it", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_ja {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.ja", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_ko {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.ko", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_nl {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.nl", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_no {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.no", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_pl {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.pl", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_pt_BR {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.pt-BR", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_pt_PT {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.pt-PT", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_ro {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.ro", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_ru {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.ru", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_sk {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.sk", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_sl {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.sl", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_sv {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.sv", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_th {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.th", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_tr {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.tr", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_zh_Hans {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.zh-Hans", resourceCulture);
            }
        }
        
        public static string hideDetailsLink_Text_zh_Hant {
            get {
                return ResourceManager.GetString("hideDetailsLink.Text.zh-Hant", resourceCulture);
            }
        }
        
        public static string learnMoreLink_Text {
            get {
                return ResourceManager.GetString("learnMoreLink.Text", resourceCulture);
            }
        }
        
        public static string noButton_Text {
            get {
                return ResourceManager.GetString("noButton.Text", resourceCulture);
            }
        }
        
        public static string noButton_Text_bg {
            get {
                return ResourceManager.GetString("noButton.Text.bg", resourceCulture);
            }
        }
        
        public static string noButton_Text_cs {
            get {
                return ResourceManager.GetString("noButton.Text.cs", resourceCulture);
            }
        }
        
        public static string noButton_Text_da {
            get {
                return ResourceManager.GetString("noButton.Text.da", resourceCulture);
            }
        }
        
        public static string noButton_Text_de {
            get {
                return ResourceManager.GetString("noButton.Text.de", resourceCulture);
            }
        }
        
        public static string noButton_Text_el {
            get {
                return ResourceManager.GetString("noButton.Text.el", resourceCulture);
            }
        }
        
        public static string noButton_Text_es {
            get {
                return ResourceManager.GetString("noButton.Text.es", resourceCulture);
            }
        }
        
        public static string noButton_Text_et {
            get {
                return ResourceManager.GetString("noButton.Text.et", resourceCulture);
            }
        }
        
        public static string noButton_Text_fi {
            get {
                return ResourceManager.GetString("noButton.Text.fi", resourceCulture);
            }
        }
        
        public static string noButton_Text_fr {
            get {
                return ResourceManager.GetString("noButton.Text.fr", resourceCulture);
            }
        }
        
        public static string noButton_Text_hr {
            get {
                return ResourceManager.GetString("noButton.Text.hr", resourceCulture);
            }
        }
        
        public static string noButton_Text_hu {
            get {
                return ResourceManager.GetString("noButton.Text.hu", resourceCulture);
            }
        }
        
        public static string noButton_Text_it {
            get {
                return ResourceManager.GetString("noButton.Text.it", resourceCulture);
            }
        }
        
        public static string noButton_Text_ja {
            get {
                return ResourceManager.GetString("noButton.Text.ja", resourceCulture);
            }
        }
        
        public static string noButton_Text_ko {
            get {
                return ResourceManager.GetString("noButton.Text.ko", resourceCulture);
            }
        }
        
        public static string noButton_Text_nl {
            get {
                return ResourceManager.GetString("noButton.Text.nl", resourceCulture);
            }
        }
        
        public static string noButton_Text_no {
            get {
                return ResourceManager.GetString("noButton.Text.no", resourceCulture);
            }
        }
        
        public static string noButton_Text_pl {
            get {
                return ResourceManager.GetString("noButton.Text.pl", resourceCulture);
            }
        }
        
        public static string noButton_Text_pt_BR {
            get {
                return ResourceManager.GetString("noButton.Text.pt-BR", resourceCulture);
            }
        }
        
        public static string noButton_Text_pt_PT {
            get {
                return ResourceManager.GetString("noButton.Text.pt-PT", resourceCulture);
            }
        }
        
        public static string noButton_Text_ro {
            get {
                return ResourceManager.GetString("noButton.Text.ro", resourceCulture);
            }
        }
        
        public static string noButton_Text_ru {
            get {
                return ResourceManager.GetString("noButton.Text.ru", resourceCulture);
            }
        }
        
        public static string noButton_Text_sk {
            get {
                return ResourceManager.GetString("noButton.Text.sk", resourceCulture);
            }
        }
        
        public static string noButton_Text_sl {
            get {
                return ResourceManager.GetString("noButton.Text.sl", resourceCulture);
            }
        }
        
        public static string noButton_Text_sv {
            get {
                return ResourceManager.GetString("noButton.Text.sv", resourceCulture);
            }
        }
        
        public static string noButton_Text_th {
            get {
                return ResourceManager.GetString("noButton.Text.th", resourceCulture);
            }
        }
        
        public static string noButton_Text_tr {
            get {
                return ResourceManager.GetString("noButton.Text.tr", resourceCulture);
            }
        }
        
        public static string noButton_Text_zh_Hans {
            get {
                return ResourceManager.GetString("noButton.Text.zh-Hans", resourceCulture);
            }
        }
        
        public static string noButton_Text_zh_Hant {
            get {
                return ResourceManager.GetString("noButton.Text.zh-Hant", resourceCulture);
            }
        }
        
        public static string nucSentence_Text {
            get {
                return ResourceManager.GetString("nucSentence.Text", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_bg {
            get {
                return ResourceManager.GetString("nucSentence.Text.bg", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_cs {
            get {
                return ResourceManager.GetString("nucSentence.Text.cs", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_da {
            get {
                return ResourceManager.GetString("nucSentence.Text.da", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_de {
            get {
                return ResourceManager.GetString("nucSentence.Text.de", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_el {
            get {
                return ResourceManager.GetString("nucSentence.Text.el", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_es {
            get {
                return ResourceManager.GetString("nucSentence.Text.es", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_et {
            get {
                return ResourceManager.GetString("nucSentence.Text.et", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_fi {
            get {
                return ResourceManager.GetString("nucSentence.Text.fi", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_fr {
            get {
                return ResourceManager.GetString("nucSentence.Text.fr", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_hr {
            get {
                return ResourceManager.GetString("nucSentence.Text.hr", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_hu {
            get {
                return ResourceManager.GetString("nucSentence.Text.hu", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_it {
            get {
                return ResourceManager.GetString("nucSentence.Text.it", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_ja {
            get {
                return ResourceManager.GetString("nucSentence.Text.ja", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_ko {
            get {
                return ResourceManager.GetString("nucSentence.Text.ko", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_nl {
            get {
                return ResourceManager.GetString("nucSentence.Text.nl", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_no {
            get {
                return ResourceManager.GetString("nucSentence.Text.no", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_pl {
            get {
                return ResourceManager.GetString("nucSentence.Text.pl", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_pt_BR {
            get {
                return ResourceManager.GetString("nucSentence.Text.pt-BR", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_pt_PT {
            get {
                return ResourceManager.GetString("nucSentence.Text.pt-PT", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_ro {
            get {
                return ResourceManager.GetString("nucSentence.Text.ro", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_ru {
            get {
                return ResourceManager.GetString("nucSentence.Text.ru", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_sk {
            get {
                return ResourceManager.GetString("nucSentence.Text.sk", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_sl {
            get {
                return ResourceManager.GetString("nucSentence.Text.sl", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_sv {
            get {
                return ResourceManager.GetString("nucSentence.Text.sv", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_th {
            get {
                return ResourceManager.GetString("nucSentence.Text.th", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_tr {
            get {
                return ResourceManager.GetString("nucSentence.Text.tr", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_zh_Hans {
            get {
                return ResourceManager.GetString("nucSentence.Text.zh-Hans", resourceCulture);
            }
        }
        
        public static string nucSentence_Text_zh_Hant {
            get {
                return ResourceManager.GetString("nucSentence.Text.zh-Hant", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_bg {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.bg", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_cs {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.cs", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_da {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.da", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_de {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.de", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_el {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.el", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_es {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.es", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_et {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.et", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_fi {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.fi", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_fr {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.fr", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_hr {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.hr", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_hu {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.hu", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_it {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.it", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_ja {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.ja", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_ko {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.ko", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_nl {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.nl", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_no {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.no", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_pl {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.pl", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_pt_BR {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.pt-BR", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_pt_PT {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.pt-PT", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_ro {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.ro", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_ru {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.ru", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_sk {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.sk", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_sl {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.sl", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_sv {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.sv", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_th {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.th", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_tr {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.tr", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_zh_Hans {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.zh-Hans", resourceCulture);
            }
        }
        
        public static string seeDetailsLink_Text_zh_Hant {
            get {
                return ResourceManager.GetString("seeDetailsLink.Text.zh-Hant", resourceCulture);
            }
        }
        
        public static string yesButton_Text {
            get {
                return ResourceManager.GetString("yesButton.Text", resourceCulture);
            }
        }
        
        public static string yesButton_Text_bg {
            get {
                return ResourceManager.GetString("yesButton.Text.bg", resourceCulture);
            }
        }
        
        public static string yesButton_Text_cs {
            get {
                return ResourceManager.GetString("yesButton.Text.cs", resourceCulture);
            }
        }
        
        public static string yesButton_Text_da {
            get {
                return ResourceManager.GetString("yesButton.Text.da", resourceCulture);
            }
        }
        
        public static string yesButton_Text_de {
            get {
                return ResourceManager.GetString("yesButton.Text.de", resourceCulture);
            }
        }
        
        public static string yesButton_Text_el {
            get {
                return ResourceManager.GetString("yesButton.Text.el", resourceCulture);
            }
        }
        
        public static string yesButton_Text_es {
            get {
                return ResourceManager.GetString("yesButton.Text.es", resourceCulture);
            }
        }
        
        public static string yesButton_Text_et {
            get {
                return ResourceManager.GetString("yesButton.Text.et", resourceCulture);
            }
        }
        
        public static string yesButton_Text_fi {
            get {
                return ResourceManager.GetString("yesButton.Text.fi", resourceCulture);
            }
        }
        
        public static string yesButton_Text_fr {
            get {
                return ResourceManager.GetString("yesButton.Text.fr", resourceCulture);
            }
        }
        
        public static string yesButton_Text_hr {
            get {
                return ResourceManager.GetString("yesButton.Text.hr", resourceCulture);
            }
        }
        
        public static string yesButton_Text_hu {
            get {
                return ResourceManager.GetString("yesButton.Text.hu", resourceCulture);
            }
        }
        
        public static string yesButton_Text_it {
            get {
                return ResourceManager.GetString("yesButton.Text.it", resourceCulture);
            }
        }
        
        public static string yesButton_Text_ja {
            get {
                return ResourceManager.GetString("yesButton.Text.ja", resourceCulture);
            }
        }
        
        public static string yesButton_Text_ko {
            get {
                return ResourceManager.GetString("yesButton.Text.ko", resourceCulture);
            }
        }
        
        public static string yesButton_Text_nl {
            get {
                return ResourceManager.GetString("yesButton.Text.nl", resourceCulture);
            }
        }
        
        public static string yesButton_Text_no {
            get {
                return ResourceManager.GetString("yesButton.Text.no", resourceCulture);
            }
        }
        
        public static string yesButton_Text_pl {
            get {
                return ResourceManager.GetString("yesButton.Text.pl", resourceCulture);
            }
        }
        
        public static string yesButton_Text_pt_BR {
            get {
                return ResourceManager.GetString("yesButton.Text.pt-BR", resourceCulture);
            }
        }
        
        public static string yesButton_Text_pt_PT {
            get {
                return ResourceManager.GetString("yesButton.Text.pt-PT", resourceCulture);
            }
        }
        
        public static string yesButton_Text_ro {
            get {
                return ResourceManager.GetString("yesButton.Text.ro", resourceCulture);
            }
        }
        
        public static string yesButton_Text_ru {
            get {
                return ResourceManager.GetString("yesButton.Text.ru", resourceCulture);
            }
        }
        
        public static string yesButton_Text_sk {
            get {
                return ResourceManager.GetString("yesButton.Text.sk", resourceCulture);
            }
        }
        
        public static string yesButton_Text_sl {
            get {
                return ResourceManager.GetString("yesButton.Text.sl", resourceCulture);
            }
        }
        
        public static string yesButton_Text_sv {
            get {
                return ResourceManager.GetString("yesButton.Text.sv", resourceCulture);
            }
        }
        
        public static string yesButton_Text_th {
            get {
                return ResourceManager.GetString("yesButton.Text.th", resourceCulture);
            }
        }
        
        public static string yesButton_Text_tr {
            get {
                return ResourceManager.GetString("yesButton.Text.tr", resourceCulture);
            }
        }
        
        public static string yesButton_Text_zh_Hans {
            get {
                return ResourceManager.GetString("yesButton.Text.zh-Hans", resourceCulture);
            }
        }
        
        public static string yesButton_Text_zh_Hant {
            get {
                return ResourceManager.GetString("yesButton.Text.zh-Hant", resourceCulture);
            }
        }
    }
}
