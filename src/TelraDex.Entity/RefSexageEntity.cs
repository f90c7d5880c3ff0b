using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
	/// <summary>
	/// Référentiel fixe de données. Contient la description des codes de sexage.
	/// </summary>
	public class RefSexage
	{
		/// <summary>
		/// The string Code is the key that IA.CodeSexage references.
		/// </summary>
		[Key]
        [MaxLength(191)]
		public string Code { get; set; }

		[Required]
        [MaxLength(191)]
		public string CodeTrad { get; set; }

		[Required]
		public DateTime DateMaj { get; set; }
	}
}
