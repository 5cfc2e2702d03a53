/*
 * Holds a barcode value as a single settable string property.
 */
namespace alraBex
{
    public class BarcodeEventArgs
    {
        public string Barcode { get; set; }
    }
}
