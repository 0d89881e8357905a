/*
 * Lists the field kinds, from plain text through money to custom.
 */
using System.Diagnostics.CodeAnalysis;

namespace MelnoLia.Controls.Models.Schema;

public enum SsFieldKind { Text, Number, Date, Boolean, Select, Money, Custom }
