/*
 * Wraps one ScriptAlignment value as CharacterStyle; Clone returns a memberwise copy holding that
 * same value.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathCharacterStyleHolder
    {
        public ScriptAlignment CharacterStyle { get; set; }

        public MathCharacterStyleHolder Clone()
        {
            var item = (MathCharacterStyleHolder)MemberwiseClone();
            return item;
        }
    }
}
