/*
 * Helpers that turn snake_case names into display text, strip a "__" group suffix or map it to a
 * pair of tab names, read an enum value's Description attribute, round-trip UTF-8 text through
 * Base64, and find a TabItem in a TabControl by Tag or by Name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Controls;

namespace SelsaTro.QUAVOTO.MLib
{
    public static class Utils
    {
        /// <summary>
        /// Splits on '_', trims each piece, drops empty pieces and upper-cases only the first
        /// letter of each, so "  data__de_envio" gives "Data De Envio"; the rest of each word keeps
        /// its case.
        /// </summary>
        public static string SnakeToTitle(string source, string separator = " ")
        {
            return string.Join(separator, source.Split('_').Select(w => w.Trim()).Where(w => w.Length > 0).Select(w => w.Substring(0, 1).ToUpper() + w.Substring(1)));
        }

        public static string TitleCase(string nome)
        {
            return SnakeToTitle(nome);
        }

        public static string PascalCase(string nome)
        {
            return SnakeToTitle(nome, "");
        }

        public static string NomeSemGrupo(string nome)
        {
            return nome.Split(new string[] { "__" }, StringSplitOptions.None)[0];
        }

        public static string NomeAmigavel(string nome)
        {
            // Example: "data_de_envio__hcu" loses its group to become "data_de_envio", then "Data
            // De Envio", then "Data de Envio"; only De and Do with a space on both sides are
            // lowered.
            return TitleCase(NomeSemGrupo(nome)).Replace(" De ", " de ").Replace(" Do ", " do ");
        }

        public static string[] NomeDaAbaDeGrupo(string grupo)
        {
            if (grupo.Length == 0) return null;
            // Index 1 is the text after the first "__", so a non-empty grupo without "__" makes
            // this index throw.
            switch (grupo.Split(new string[] { "__" }, StringSplitOptions.None)[1])
            {
                case "hcu":
                    return new string[] { "tiHCU", "tcHCU" };

                case "vup":
                    return new string[] { "tiVUP", "tcVUP" };

                case "vup_util":
                case "util":
                    return new string[] { "tiUtilitarios", "tcUtilitarios" };

                default:
                    return null;
            }
        }

        public static string DescricaoEnum<T>(T value)
        {
            if (value == null) return "";
            // For a combined flags value, ToString yields a comma list that names no field, so fi
            // is null and the plain ToString text is returned.
            FieldInfo fi = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = fi?.GetCustomAttributes(typeof(DescriptionAttribute), false).SingleOrDefault() as DescriptionAttribute;
            return attribute != null ? attribute.Description : value.ToString();
        }

        public static string Base64Decode(string codificado)
        {
            byte[] data = Convert.FromBase64String(codificado);
            return Encoding.UTF8.GetString(data);
        }

        public static string Base64Encode(string texto)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(texto));
        }

        public static TabItem TabItemPelaTag(TabControl parent, string tag)
        {
            if (parent == null) return null;
            foreach (TabItem item in parent.Items)
            {
                if (item.Tag.ToString() == tag) return item;
            }
            return null;
        }

        public static TabItem TabItemPeloNome(TabControl parent, string nome)
        {
            if (parent == null) return null;
            foreach (TabItem item in parent.Items)
            {
                if (item.Name == nome) return item;
            }
            return null;
        }
    }
}
