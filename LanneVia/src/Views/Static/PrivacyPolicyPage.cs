/*
 * Builds the whole page in code as a two-row grid: a 75-unit header, where a tap on the strip or
 * the back image calls OnHeaderBackImagePressed, above a scrolling stack of headings and
 * paragraphs added in order by two helpers.
 */
using System;
using Xamarin.Forms;

namespace LanneVia.Views.Static
{
    public partial class PrivacyPolicyPage : ContentPage
    {
        void InitializeComponent()
        {
            SetValue(global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            SetDynamicResource(BackgroundColorProperty, "AppBackgroundColor");

            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(75) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var headerPadding = new OnPlatform<Thickness>();
            headerPadding.Android = new Thickness(0, 10, 0, 0);
            headerPadding.iOS = new Thickness(0, 10, 0, 0);

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = headerPadding
            };
            Grid.SetRow(header, 0);
            Grid.SetColumn(header, 0);
            header.SetDynamicResource(VisualElement.BackgroundColorProperty, "AppHeaderBackgroundColor");
            var headerTap = new TapGestureRecognizer();
            headerTap.Tapped += OnHeaderBackImagePressed;
            header.GestureRecognizers.Add(headerTap);

            var backImage = new Image
            {
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start
            };
            backImage.SetDynamicResource(Image.SourceProperty, "IconBack");
            var backImageTap = new TapGestureRecognizer();
            backImageTap.Tapped += OnHeaderBackImagePressed;
            backImage.GestureRecognizers.Add(backImageTap);
            header.Children.Add(backImage);

            var titleLabel = new Label
            {
                Margin = new Thickness(0, 0, 40, 0),
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = "Datenschutzerklärung"
            };
            titleLabel.SetDynamicResource(Label.TextColorProperty, "AppHeaderTextColor");
            header.Children.Add(titleLabel);
            grid.Children.Add(header);

            var scrollView = new ScrollView();
            Grid.SetRow(scrollView, 1);
            Grid.SetColumn(scrollView, 0);

            var content = new StackLayout { Margin = new Thickness(10) };

            AddParagraph(content, "rate your club heißt Sie herzlich Willkommen und möchte Sie gerne mit den wichtigsten Informationen zum Datenschutz für die Nutzung dieser App vertraut machen.");
            AddHeading(content, "I. Inhalt der Datenschutzerklärung");
            AddParagraph(content, "Bei rate your club nehmen wir den Schutz Ihrer persönlichen Daten sehr ernst. Wir behandeln Ihre personenbezogenen Daten vertraulich und entsprechend der gesetzlichen Datenschutzvorschriften sowie dieser Datenschutzerklärung. Darüber hinaus befolgt rate your club die Datenschutzrichtlinien des Berufsverbandes Deutscher Markt- und Sozialforscher e.V. (BVM), des Arbeitskreises Deutscher Markt- und Sozialforschungsinstitute e.V. (ADM) und der Deutschen Gesellschaft für Online-Forschung e.V. (DGOF).");
            AddParagraph(content, "Erhoben werden folgende Daten bei Nutzung der App: Die Geräte-ID, das Betriebssystem, Gerätename und Push-Token (soweit freigeschaltet). ");
            AddParagraph(content, "Die Nutzung unserer App ist ohne Angabe personenbezogener Daten möglich. Soweit auf unseren Seiten personenbezogene Daten (beispielsweise Name, Telefonnummer oder E-Mail-Adresse) erhoben werden, erfolgt ihre Angabe auf freiwilliger Basis. Diese Daten werden ohne Ihre ausdrückliche Zustimmung nicht an Dritte weitergegeben.");
            AddParagraph(content, "Personenbezogene Daten sind alle Informationen über persönliche und sachliche Verhältnisse einer bestimmten oder bestimmbaren Person. Darunter fallen Informationen und Angaben wie Ihr Name, Ihre Adresse oder sonstige Postanschrift, die Telefonnummer und E-Mail-Adresse. Informationen, mit deren Hilfe Ihre Identität nicht festgestellt werden kann, gehören nicht dazu. Solche nicht-personenbezogenen Informationen liegen vor, wenn zum Beispiel jeweils ausschließlich die Körpergröße, das Geschlecht, das Alter, die Ausbildung oder das Einkommen angegeben werden. ");
            AddParagraph(content, "Sie können die Apps ohne Angabe persönlicher Daten nutzen. Eine Registrierung ist nicht nötig. Wenn Sie uns über die Feedback-Funktion eine E-Mail senden, wird Ihre E-Mail-Adresse und je nach Ihren persönlichen E-Mail-Einstellungen Ihr Name und die Nachricht an sich an uns übermittelt. Diese Daten werden nur zur Beantwortung Ihrer Anfrage verwendet und nicht gespeichert. Sobald Sie auf die Feedback-Funktion klicken, öffnet sich auf Ihrem Gerät die gespeicherte Email-App mit einer offenen Email, in der bereits die folgenden Informationen im Emailtext vorausgefüllt sind: App-Version, OS-Version, Info über die Art des Device. Sie haben die Möglichkeit, vor Absenden der Email diese Informationen zu löschen. ");
            AddHeading(content, "II. App-Berechtigungen");
            AddParagraph(content, "Ihre Konten (Konten auf dem Gerät suchen): Wird auf Geräten mit älteren Android-Versionen für den Empfang von Push-Mitteilungen benötigt, da ein vorhandenes Google-Konto erforderlich ist. Mit dieser Berechtigung ist es nur möglich, abzufragen, ob ein Konto vorhanden ist. Die Liste der gefundenen Konten wird nicht übermittelt und die Daten der Konten selbst sind den Apps nicht zugänglich.");
            AddParagraph(content, "Speicher (USB-Speicherinhalte ändern oder löschen) Wird benötigt, um auf Geräten mit wenig internem Speicher Daten wie beispielsweise Bilder zwischenspeichern zu können. Die Apps greifen hierfür ausschließlich auf das von ihr erstellte Cache-Verzeichnis zu. Andere Daten auf dem USB-Speicher werden weder gelesen noch manipuliert.");
            AddParagraph(content, "System-Tools (Standby-Modus deaktivieren): Hiermit ist es zukünftig optional möglich, beim Erhalt einer Push-Nachricht das Gerät aus dem Ruhezustand zu holen.");
            AddParagraph(content, "Hardware-Steuerelemente (Vibrationsalarm steuern): Optional wird der Vibrationsalarm ausgelöst, wenn das Gerät eine Push-Nachricht erhält.");
            AddParagraph(content, "Entwickler-Tools (Zugriff auf geschützten Speicher testen): Diese Berechtigung wird standardmäßig von Google angefordert und von den Apps nicht verwendet.");
            AddHeading(content, "III. IP-Adresse");
            AddParagraph(content, "Mit Ihrem Zugriff auf Inhalte der Apps werden mögliche Identifizierungsdaten (IP-Adresse) und weitere Angaben (Datum, Uhrzeit, betrachtete Seite) auf unserem Server für Zwecke der Datensicherheit gespeichert. Eine Auswertung der Daten erfolgt ausschließlich für statistische Zwecke und dann in anonymisierter oder pseudonymisierter Form (d.h. um mehrere Nummern verkürzte oder in eine andere Zahlenfolge verschlüsselte IP-Adresse).");
            AddHeading(content, "IV. Zur Weitergabe personenbezogener Daten an Dritte");
            AddParagraph(content, "rate your club nutzt Ihre personenbezogenen Informationen nur intern und geben sie nur an solche Unternehmen weiter, die bei der Leistungserbringung beteiligt sind. Die von rate your club erhobenen Daten werden in anonymisierter und aggregierter Art und Weise an Sponsoren, Clubs, Medienvertreter, etc. weitergegeben. Sollten Sie hiermit nicht einverstanden sein, teilen Sie dieses bitte rate your club umgehend mit: datenschutz@fanvote.example.");
            AddParagraph(content, "Andernfalls werden Ihre personenbezogenen Angaben nicht an Dritte weitergegeben, wenn Sie dazu nicht ausdrücklich Ihr Einverständnis gegeben haben oder wir zur Herausgabe verpflichtet sind, beispielsweise aufgrund einer gerichtlichen oder behördlichen Anordnung.");
            AddHeading(content, "V. Einsatz von Analysetools (Webtracking)");
            AddParagraph(content, "Als Tracking Tool verwenden wir Mixpanel: ");
            AddParagraph(content, "Um Statistiken zur Nutzung unseres Dienstes und zu den Besuchen auf der App zu erstellen, verwenden wir Mixpanel. Mixpanel ist ein Analysedienst, der von der Mixpanel, Inc., 405 Howard St, Floor 2, San Francisco, CA 94105, USA betrieben wird. Mixpanel setzt auf Cookie-, und Pixel- Technologien. Diese Daten werden dann von Mixpanel anonymisiert analysiert und an uns weitergeleitet. Wir erhalten dadurch Einsicht in die Art und Weise, wie die App insgesamt genutzt wird, und wie wir diese verbessern können. Darüber hinaus können wir dadurch zielgerichtete Push-Nachrichten versenden. Mixpanel ist nach EU-U.S. Privacy Shield zertifiziert. Dies garantiert, dass Ihre Daten nicht an Dritte weitergegeben werden und Mixpanel selbst keine Einsicht der Daten erhält. Weitere Informationen zur Datenschutzerklärung von Mixpanel finden Sie unter folgendem Link: https://mixpanel.com/privacy/.");
            AddHeading(content, "VI. Google Analytics");
            AddParagraph(content, "Diese App nutzt Funktionen des Webanalysedienstes Google Analytics. Anbieter ist die Google Inc. 1600 Amphitheatre Parkway Mountain View, CA 94043, USA. Google Analytics verwendet sog. „Cookies“. Das sind Textdateien, die auf Ihrem Gerät gespeichert werden und die eine Analyse der Benutzung der App durch Sie ermöglichen. Die durch den Cookie erzeugten Informationen über Ihre Benutzung dieser App werden in der Regel an einen Server von Google in den USA übertragen und dort gespeichert. Im Falle der Aktivierung der IP-Anonymisierung auf dieser App wird Ihre IP-Adresse von Google jedoch innerhalb von Mitgliedstaaten der Europäischen Union oder in anderen Vertragsstaaten des Abkommens über den Europäischen Wirtschaftsraum zuvor gekürzt. Nur in Ausnahmefällen wird die volle IP-Adresse an einen Server von Google in den USA übertragen und dort gekürzt. Im Auftrag des Betreibers dieser App wird Google diese Informationen benutzen, um Ihre Nutzung der App auszuwerten, um Reports über die Appaktivitäten zusammenzustellen und um weitere mit der Appnutzung und der Internetnutzung verbundene Dienstleistungen gegenüber dem Appbetreiber zu erbringen. Die im Rahmen von Google Analytics von Ihrem Browser übermittelte IP-Adresse wird nicht mit anderen Daten von Google zusammengeführt.");
            AddParagraph(content, "Sie können die Speicherung der Cookies durch eine entsprechende Einstellung Ihrer Browser-Software verhindern; wir weisen Sie jedoch darauf hin, dass Sie in diesem Fall gegebenenfalls nicht sämtliche Funktionen dieser App vollumfänglich werden nutzen können. Sie können darüber hinaus die Erfassung der durch das Cookie erzeugten und auf Ihre Nutzung der App bezogenen Daten (inkl. Ihrer IP-Adresse) an Google sowie die Verarbeitung dieser Daten durch Google verhindern, indem sie das unter dem folgenden Link verfügbare Browser-Plugin herunterladen und installieren: http://tools.google.com/dlpage/gaoptout?hl=de");
            AddParagraph(content, "Sie können der Datenverarbeitung durch Google-Analytics in den Apps folgendermaßen widersprechen: ");
            AddParagraph(content, "Auf Geräten mit Android-Betriebssystem: Info > Über die App (nach unten scrollen) > Google Analytics > Schalter: Google Analytics > aus");
            AddParagraph(content, "Auf Geräten mit IOS-Betriebssystem: Einstellungen > Einsatz von Analysetools > Schalter: Analysetool aktiv > aus");
            AddHeading(content, "VII. Nutzung von Facebook-Plugins (Like-Button)");
            AddParagraph(content, "Auf unseren Seiten sind Plugins des sozialen Netzwerks Facebook, Anbieter Facebook Inc., 1 Hacker Way, Menlo Park, California 94025, USA, integriert. Die Facebook-Plugins erkennen Sie an dem Facebook-Logo oder dem „Like-Button“ („Gefällt mir“) auf unserer Seite. Eine Übersicht über die Facebook-Plugins finden Sie hier: http://developers.facebook.com/docs/plugins/.");
            AddParagraph(content, "Wenn Sie unsere Seiten besuchen, wird über das Plugin eine direkte Verbindung zwischen Ihrem Browser und dem Facebook-Server hergestellt. Facebook erhält dadurch die Information, dass Sie mit Ihrer IP-Adresse unsere Seite besucht haben. Wenn Sie den Facebook „Like-Button“ anklicken während Sie in Ihrem Facebook-Account eingeloggt sind, können Sie die Inhalte unserer Seiten auf Ihrem Facebook-Profil verlinken. Dadurch kann Facebook den Besuch unserer Seiten Ihrem Benutzerkonto zuordnen. Wir weisen darauf hin, dass wir als Anbieter der Seiten keine Kenntnis vom Inhalt der übermittelten Daten sowie deren Nutzung durch Facebook erhalten. Weitere Informationen hierzu finden Sie in der Datenschutzerklärung von Facebook unter http://de-de.facebook.com/policy.php. Wenn Sie nicht wünschen, dass Facebook den Besuch unserer Seiten Ihrem Facebook- Nutzerkonto zuordnen kann, loggen Sie sich bitte aus Ihrem Facebook-Benutzerkonto aus.");
            AddParagraph(content, "Bei den facebook-Plugins werden die Standard-Einstellungen des Gerätes genutzt: Bei Klick auf das „Teilen-Symbol“ eines Contents öffnet sich das Standardfenster des Geräts, worüber Sie den Inhalt über Social Media, E-Mail, Whatsapp etc. teilen können. ");
            AddHeading(content, "VIII. Nutzungsbezogene Werbung (Behavioural Advertising)");
            AddParagraph(content, "Die Werbung in den Apps wird durch die anonyme Erhebung und Verarbeitung Ihres Nutzungsverhaltens auf prognostizierte Interessen hin für Sie optimiert. Als Nutzer dieser Apps erhalten Sie dadurch auf Ihre Interessen abgestimmte Werbung. ");
            AddHeading(content, "IX. Auskunft und Widerspruchsrecht");
            AddParagraph(content, "Sie können unentgeltlich und unverzüglich Auskunft über die zu Ihrer Person oder zu einem Ihnen zugeordneten Pseudonym gegebenenfalls gespeicherten Daten verlangen. Darüber hinaus haben Sie jederzeit das Recht, der weiteren Nutzung Ihrer personenbezogenen Daten für die Zukunft zu widersprechen. Dazu müssen Sie einen gültigen Nachweis erbringen, dass es sich um Ihre Daten handelt. rate your club behält sich vor, diese Auskunft elektronisch zu erteilen. ");
            AddParagraph(content, "Wenden Sie sich bitte in beiden Fällen an: E-Mail: datenschutz@fanvote.example ");

            scrollView.Content = content;
            grid.Children.Add(scrollView);
            Content = grid;
        }

        static void AddHeading(StackLayout content, string text)
        {
            // The 20-unit top margin spaces each heading from the paragraph above it, since
            // paragraphs get no margin.
            var label = new Label
            {
                Margin = new Thickness(0, 20, 0, 0),
                FontAttributes = FontAttributes.Bold,
                Text = text
            };
            label.SetDynamicResource(Label.TextColorProperty, "StaticPagesTextColor");
            content.Children.Add(label);
        }

        static void AddParagraph(StackLayout content, string text)
        {
            var label = new Label { Text = text };
            // Headings and paragraphs share this dynamic text color, so both follow the resource
            // if it changes.
            label.SetDynamicResource(Label.TextColorProperty, "StaticPagesTextColor");
            content.Children.Add(label);
        }
    }
}
