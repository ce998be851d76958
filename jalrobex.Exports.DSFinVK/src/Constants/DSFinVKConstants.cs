/*
 * Holds the fixed texts and keys used for the DSFinV-K export: a lookup from a numeric VAT key to
 * its German description, string constants for receipt types, business case types, payment types
 * and TSE process types, and the numeric VAT keys. GetVatDefinition and VatKeys use the same
 * numbering, so keys 1 to 7 match explicit cases and every other key falls into a range text. The
 * BonTypes and ProcessTypes values are what the receipt request extensions hand back, so their
 * exact spelling is what callers receive.
 */
namespace jalrobex.Exports.DSFinVK.Constants
{
    public static class DSFinVKConstants
    {
        // https://de.wikipedia.org/wiki/Umsatzsteuer_(Deutschland)#Steuers%C3%A4tze
        public static class VatDefinition
        {
            /// <summary>
            /// Maps a VAT key by exact match for 1 to 7, then by range: 8 to 999 gives the reserved
            /// text, 1000 and above the individual-case text, and zero or any negative key gives
            /// "Not defined".
            /// </summary>
            public static string GetVatDefinition(int id)
            {
                switch (id)
                {
                    case 1:
                        return "19,00 % Allgemeiner Steuersatz";
                    case 2:
                        return "7,00 % Ermäßigter Steuersatz";
                    case 3:
                        return "10,70 % Durchschnittsatz(§ 24 Abs. 1 Nr. 3 UStG) übrige Fälle";
                    case 4:
                        return "5,50 % Durchschnittsatz(§ 24 Abs. 1 Nr. 1 UStG)";
                    case 5:
                        return "0,00 % Nicht Steuerbar";
                    case 6:
                        return "0,00 % Umsatzsteuerfrei";
                    case 7:
                        return "0,00 % UmsatzsteuerNichtErmittelbar";

                    default:
                        // The keys 11, 12, 21 and 22 from VatKeys land in this branch, so
                        // GetVatDefinition(11) returns the reserved text rather than a rate
                        // description.
                        if (id >= 8 &&
                            id < 1000)
                        {
                            return "reserviert für Änderungen DSFinV-K";
                        }
                        else if (id >= 1000)
                        {
                            return "individuelle Sachverhalte (Altsteuersätze, § 13b UStG, o.ä.)";
                        }
                        else
                        {
                            // Reached only for zero and negative keys, since every positive key is
                            // caught by a case or by one of the two ranges above.
                            return "Not defined";
                        }
                }
            }
        }

        /// <summary>
        /// Receipt type texts; every value except Receipt and None carries the AV prefix.
        /// </summary>
        public static class BonTypes
        {
            public const string Receipt = "Beleg";
            public const string OtherActionElse = "AVSonstige";
            public const string OtherActionFailed = "AVBelegabbruch";
            public const string OtherActionInvoice = "AVRechnung";
            public const string OtherActionTransfer = "AVTransfer";
            public const string OtherActionOrder = "AVBestellung";
            public const string OtherActionConsumption = "AVSachbezug";
            public const string OtherActionTraining = "AVTraining";
            public const string OtherActionVoided = "AVBelegstorno";
            public const string None = "";
        }

        /// <summary>
        /// Business case type texts; several pair up as the two directions of one flow, such as
        /// creation and reduction of a receivable or of a down payment.
        /// </summary>
        public static class BusinessCaseTypes
        {
            public const string Revenue = "Umsatz";
            public const string ReturnableNormal = "Pfand";
            public const string ReturnableReverse = "PfandRueckzahlung";
            public const string Discount = "Rabatt";
            public const string ExtraCharge = "Aufschlag";
            public const string GrantNotReal = "ZuschussUnecht";
            public const string GrantReal = "ZuschussEcht";
            public const string TipEmployer = "TrinkgeldAG";
            public const string TipEmployee = "TrinkgeldAN";
            public const string VoucherPurchase = "MehrzweckgutscheinKauf";
            public const string CouponPurchase = "EinzweckgutscheinKauf";
            public const string VoucherRedemption = "MehrzweckgutscheinEinloesung";
            public const string CouponRedemption = "EinzweckgutscheinEinloesung";
            public const string ReceivableCreation = "Forderungsentstehung";
            public const string ReceivableReduction = "Forderungsaufloesung";
            public const string DownPaymentCreation = "Anzahlungseinstellung";
            public const string DownPaymentReduction = "Anzahlungsaufloesung";
            public const string CashTransferToEmptyTill = "Anfangsbestand";
            public const string CashTransferToOwner = "Privatentnahme";
            public const string CashTransferFromOwner = "Privateinlage";
            public const string CashTransferFromOrToTill = "Geldtransit";
            public const string CashTransferToEmployee = "Lohnzahlung";
            public const string CashTransferToCashBook = "Einzahlung";
            public const string CashTransferFromCashbook = "Auszahlung";
            public const string CashAmountDifference = "DifferenzSollIst";
        }

        public static class PaymentTypes
        {
            public const string Cash = "Bar";
            public const string NonCash = "Unbar";
            public const string EcCard = "ECKarte";
            public const string CreditCard = "Kreditkarte";
            public const string ElectronicPaymentProvider = "ElZahlungsdienstleister";
            public const string PrepaidCard = "Guthabenkarte";
        }

        /// <summary>
        /// Process type texts returned by GetTseProcessType; Empty is what it returns for cases
        /// 0x0008 to 0x000a.
        /// </summary>
        public static class ProcessTypes
        {
            public const string KassenbelegV1 = "Kassenbeleg-V1";
            public const string BestellungV1 = "Bestellung-V1";
            public const string SonstigerVorgang = "SonstigerVorgang";
            public const string Empty = "";
        }

        /// <summary>
        /// Numeric VAT keys for GetVatDefinition; 1 to 7 match its explicit cases, while the higher
        /// keys fall into its 8 to 999 range.
        /// </summary>
        public static class VatKeys
        {
            public const int General = 1;
            public const int Reduced = 2;
            public const int AverageRate = 3;
            public const int AverageRateReduced = 4;
            public const int NotTaxable = 5;
            public const int Excempt = 6;
            public const int NotDetectable = 7;
            public const int GeneralHistoric = 11;
            public const int ReducedHistoric = 12;
            public const int GeneralHistoricCovid = 21;
            public const int ReducedHistoricCovid = 22;
        }
    }
}
