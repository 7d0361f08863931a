// Stand-in for the host program's shared resources: the message texts and control codes the plug-in uses.
namespace CommonResources
{
    public static class ATRMessage
    {
        public const string Invalid_bin_identifier_0_Bin_id_should_be_in_the_format_CribLocker = "Invalid bin identifier {0}. Bin id should be in the format Crib-Locker";
        public const string Error_communicating_with_ModuLock_Hardware_No_transaction_booked = "Error communicating with ModuLock Hardware. No transaction booked";
        public const string Error_communicating_with_ModuLock_Hardware_No_transaction_booked_1 = Error_communicating_with_ModuLock_Hardware_No_transaction_booked;
        public const string Error_communicating_with_ModuLock_Hardware_No_transaction_booked_2 = Error_communicating_with_ModuLock_Hardware_No_transaction_booked;
        public const string Serial_Port_Timeout_Error_Check_cableswires_for_connectivitiy = "Serial Port Timeout Error. Check cables/wires for connectivity";
        public const string Error_communicating_with_ModuLock_Hardware_Check_cableswires_for_connectivity = "Error communicating with ModuLock Hardware. Check cables/wires for connectivity";
        public const string Invalid_CribBin_Format_0 = "Invalid CribBin Format: {0}";
        public const string Bin_0_has_an_invalid_format_The_expected_CribBin_format_for_this_machine_is_CRIBDOORNUMBERXX = "Bin {0} has an invalid format. The expected CribBin format for this machine is CRIB-DOORNUMBER(XX)";
    }

    public enum ASCIIControlCodes
    {
        AcknowledgementChar = 0x06,
        NAK = 0x15
    }
}
