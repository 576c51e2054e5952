/*
 * Switches the UI language by finding an already-merged string resource dictionary whose source
 * path matches the language, and moving it to the end of the application's merged dictionaries.
 * Later merged dictionaries take precedence in WPF lookups, so its strings override the others. On
 * a successful switch, the language is recorded in SystemContext.CurrentLang.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BrariZa.System;

namespace TeView.Common
{
    public class LangUtil
    {
        public static void ChangeLang(string lang) {
            if (lang == null || lang == "")
                return;
            // Any language other than "zh-CN" selects the default string file.
            string uri ="Resources\\Lang\\StringResources.xaml";
            if (lang == "zh-CN")
            {
                uri = "Resources\\Lang\\StringResources.zh-CN.xaml";
            }
            //加载资源XAML文件
            List<ResourceDictionary> resourceDictionaryList = new List<ResourceDictionary>();
            // The search runs over a copy of the merged dictionaries, so the collection can be
            // changed afterwards.
            foreach (ResourceDictionary i in Application.Current.Resources.MergedDictionaries)
            {
                resourceDictionaryList.Add(i);
            }
            ResourceDictionary resourceDictionary = null;
            foreach (ResourceDictionary i in resourceDictionaryList)
            {
                // The match is exact on the original source string, so the dictionary must have
                // been merged with this same relative path and backslashes.
                if (i != null && i.Source != null  && i.Source.OriginalString != null && i.Source.OriginalString.Equals(uri))
                {
                    resourceDictionary = i;
                    break;
                }
            }
            // If no dictionary matches, nothing changes and CurrentLang keeps its previous value.
            if (resourceDictionary != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                SystemContext.CurrentLang = lang;
            }
        }
    }
}
