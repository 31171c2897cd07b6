using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    public class PageGroupingHelper
    {
        /// <summary>
        /// Only Normal and MacroContent pages change type; any other type keeps its type but still
        /// gets the group id.
        /// </summary>
        public static void GroupPage(FuplaPage page, int groupId)
        {
            switch (page.PageType)
            {
                case PageType.Normal:
                    page.SetPageType(PageType.MacroContainer);
                    break;
                case PageType.MacroContent:
                    page.SetPageType(PageType.MacroContentContainer);
                    break;
            }

            page.SetGroupId(groupId);
        }

        /// <summary>
        /// Pages of other types are left untouched, including their group id.
        /// </summary>
        public static void UngroupPage(FuplaPage page)
        {
            switch (page.PageType)
            {
                case PageType.MacroContainer:
                    page.SetPageType(PageType.Normal);
                    page.SetGroupId(0);
                    break;
                case PageType.MacroContentContainer:
                    page.SetPageType(PageType.MacroContent);
                    page.SetGroupId(0);
                    break;
            }
        }

        /// <summary>
        /// Group pages count as part of a group but not as inside one, unlike IsInsideGroup.
        /// </summary>
        public static bool IsFromGroup(FuplaPage page)
        {
            return page.PageType == PageType.Group || page.PageType == PageType.MacroContainer || page.PageType == PageType.MacroContentContainer;
        }

        public static bool IsInsideGroup(FuplaPage page)
        {
            return page.PageType == PageType.MacroContainer || page.PageType == PageType.MacroContentContainer;
        }

        /// <summary>
        /// Algoritmo per trovare il nome comune nel gruppo formato dai nomi delle pagine dello stesso.
        /// </summary>
        /// <param name="pages">Le pagine del gruppo.</param>
        /// <returns>Il nome calcolato</returns>
        /// <remarks>
        /// L'algoritmo procede per nomi comuni, ovvero partendo dal nome di ogni 
        /// pagina costruisce un dizionario (nome, numero occorrenze), dove nome è 
        /// uno dei token separati dai delimitatori d'interesse.
        /// Successivamente il dizionario viene scansionato per ottenere la parola 
        /// con il massimo numero di occorrenze: se tale numero è maggiore di 1 allora 
        /// la parola è ritornata, altrimenti non è stato possibile trovare un nome comune 
        /// e viene ritornato "GROUP".
        /// </remarks>
        public static string ComputeGroupName(IEnumerable<FuplaPage> pages)
        {
            // Count() runs the sequence once here and foreach runs it again, so a lazy source is
            // read twice.
            if (pages.Count() <= 1)
            {
                return "GROUP";
            }

            // Dizionario che conterrà nome, numero occorrenze
            var dictionary = new Dictionary<string, int>();

            // delimitatori d'interesse
            string[] delimeters = { " ", ".", ":", "_", "(", ")" };

            // Ciclo per riempire il dizionario contenente nome, numero occorrenze
            foreach (var page in pages)
            {
                // Rompe il nome della pagina in token separati dai
                // delimitatori, e ritorna un array di stringhe che
                // contiene i token. Le stringhe vuote (risultato di più
                // delimitatori consecutivi) vengono eliminate.
                var pageNameParts = page.Name.Split(delimeters, System.StringSplitOptions.RemoveEmptyEntries);

                // Ciclo per ogni token del nome della pagina
                foreach (var namePart in pageNameParts)
                {
                    // Verifica se nel dizionario è presente
                    // la stringa di ingresso
                    int numOccurences;
                    // Token keys are case-sensitive: "Pump" and "PUMP" are counted apart.
                    if (!dictionary.TryGetValue(namePart, out numOccurences))
                    {
                        // Nel caso non sia ancora presente la stringa di ingresso, aggiunge
                        // nuovo record con valore 1
                        dictionary.Add(namePart, 1);
                    }
                    else
                    {
                        // Nel caso la stringa di ingresso sia già presente,
                        // aggiorna il numero di occorrenze senza aggiungere
                        // nuovi record
                        dictionary[namePart] = ++numOccurences;
                    }
                }
            }

            // Estrae il record con il nome che ha la
            // massima occorrenza
            if (dictionary.Count != 0)
            {
                // Ties keep the earlier entry, but Dictionary order is not guaranteed, so which
                // tied token wins is not fixed. Example: "Motor_1" and "Motor_2" give Motor=2, so
                // "Motor" is returned.
                var maxOccurence = dictionary.Aggregate((left, right) => left.Value > right.Value ? left : right);

                // Verifica l'appartenenza al gruppo: se la parola ha almeno due occorrenze ritorna la parola come nome,
                // altrimenti "GROUP"
                if (maxOccurence.Value > 1)
                {
                    // A token repeated twice within a single page title also reaches 2, so it does
                    // not have to appear on two pages.
                    return maxOccurence.Key;
                }
            }

            return "GROUP";
        }
    }
}
