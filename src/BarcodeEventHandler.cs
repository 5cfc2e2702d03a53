/*
 * Declares the handler signature taking a sender and BarcodeEventArgs.
 */
namespace alraBex;

public delegate void BarcodeEventHandler(object sender, BarcodeEventArgs args);
