namespace ArtHistoryFlashcards
{
    /// <summary>
    /// The decompiler's string table: each id stands for the string its callers use.
    /// </summary>
    internal static class h
    {
        internal static class av
        {
            internal static string arg(int id)
            {
                switch (id)
                {
                    case 0x1042: return "IsEditing";
                    case 0x1058: return "IsSelected";
                    case 0x1070: return "Name";
                    case 0x107C:
                    case 0x10B2: return "IsDirty";
                    case 0x108E: return "IsDirtyString";
                    case 0x10AC: return "*";
                    case 0x1086: return "";
                    case 0x10C4:
                    case 0x10D6: return "CardSet";
                    case 0x10E8: return "name";
                    default: return string.Empty;
                }
            }
        }
    }
}
