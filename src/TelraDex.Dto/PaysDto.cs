/*
 * Describes a country by Code and Libelle, with its default language and nullable minimum and
 * maximum lengths for Nom, NumOff and NumTra values. ToString returns Code.
 */
namespace TelraDex.Dto
{
    public class PaysDto : EntityDto
    {
        #region Properties

        public string Code { get; set; }
        public LangageDto LangageParDefaut { get; set; }
        public string LangageParDefautId { get; set; }
        public string Libelle { get; set; }
        public short? LongMaxiNom { get; set; }
        public short? LongMaxiNumOff { get; set; }
        public short? LongMaxiNumTra { get; set; }
        public short? LongMiniNom { get; set; }
        public short? LongMiniNumOff { get; set; }
        public short? LongMiniNumTra { get; set; }
		#endregion

		#region ToString

		public override string ToString()
		{
			return Code;
		}

		#endregion
	}
}
