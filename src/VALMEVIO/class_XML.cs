/*
 * Saves objects to XML files with XmlSerializer and reads them back, and copies values between an
 * object's public properties and the controls of a WinForms form whose names match. class_XML
 * keeps a path and the types for a separate object, while class_derivation_XML is a base class: it
 * serializes the derived runtime type and copies a freshly read instance into itself. When extra
 * types are given, both fetch their serializer from the shared cache, and their Save and Load
 * methods log failures through class_Developer_LorviDor.Console_Write. class_sXML adds helpers
 * that serialize to and from strings, and class_XmlArgs exposes an instance's own XML through two
 * properties.
 */
using System;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Security;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace VALMEVIO
{
    /// <summary>
    /// XMLの宣言
    /// </summary>
    /// <example>
    /// string myXmlFilePath = @"c:\your_file.xml";
    /// class_XML mySample = new class_XML(myXmlFilePath, typeof(MySerializableClass));
    /// </example>
    public class class_XML
    {
        public string p_str_XML_Path { get; set; }
        /// <summary>
        /// The type given to XmlSerializer as the root. It stays null when the constructor receives
        /// no types.
        /// </summary>
        public Type p_type_Main_Type { get; set; }
        /// <summary>
        /// Either null, or the whole type list passed to the constructor, including the main type
        /// at index 0.
        /// </summary>
        public Type[] p_typeA_Sub_Type { get; set; }

        /// <summary>
        /// The first type becomes the root, and any further types make the whole list the extra
        /// types. For example, (path, typeof(A), typeof(B)) gives a main type of A and extra types
        /// of [A, B].
        /// </summary>
        public class_XML(string str_Path, params Type[] TypeA_XML_Types)
        {
            p_str_XML_Path = str_Path;

            // With zero types the method returns early, so both type properties keep their default
            // null.
            switch (TypeA_XML_Types.Length)
            {
                case 0:
                    return;
                case 1:
                    p_type_Main_Type = TypeA_XML_Types[0];
                    p_typeA_Sub_Type = null;
                    return;
                default:
                    p_type_Main_Type = TypeA_XML_Types[0];
                    p_typeA_Sub_Type = TypeA_XML_Types;
                    return;
            }

        }

        /// <summary>
        /// A serializer built with extra types generates a new assembly each time and is never
        /// unloaded, so one is kept for each set of types.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, XmlSerializer> dic_Serializer = new System.Collections.Concurrent.ConcurrentDictionary<string, XmlSerializer>();
        /// <summary>
        /// Looks up or builds a serializer keyed on the assembly-qualified names of the main type
        /// and each extra type, joined with "|". For main A and extras [A, B], the key is "A|A|B"
        /// spelled with full names. The same key always returns the same instance, so the
        /// serializer is built at most once per type set; ConcurrentDictionary.GetOrAdd may run the
        /// factory more than once under contention but keeps only one result.
        /// </summary>
        internal static XmlSerializer xs_Serializer(Type type_Main, Type[] typeA_Sub)
        {
            return dic_Serializer.GetOrAdd(type_Main.AssemblyQualifiedName + "|" + string.Join("|", typeA_Sub.Select(t => t.AssemblyQualifiedName)), k => new XmlSerializer(type_Main, typeA_Sub));
        }

        /// <summary>
        /// Returns false when serialization fails; the file is then left as it was.
        /// </summary>
        public bool Save(object obj_Target)
        {
            System.Xml.Serialization.XmlSerializer Serializer;
            // Without extra types the plain single-type constructor is used directly. Only the
            // extra-types form goes through the cache.
            if (p_typeA_Sub_Type == null)
            {
                Serializer = new System.Xml.Serialization.XmlSerializer(p_type_Main_Type);
            }
            else
            {
                Serializer = xs_Serializer(p_type_Main_Type, p_typeA_Sub_Type);
            }

            // The object is serialized into memory first, so a serialization failure does not
            // truncate the file.
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                try
                {
                    Serializer.Serialize(ms, obj_Target);
                }
                catch (Exception ex)
                {
                    class_Developer_LorviDor.Console_Write("class_XML_IO : Save \r\n str_Path : " + p_str_XML_Path, ex);
                    return false;
                }
                // This point is reached only after Serialize succeeds. Any exception from writing
                // the file is not caught here and propagates to the caller.
                System.IO.File.WriteAllBytes(p_str_XML_Path, ms.ToArray());
                return true;
            }
        }

        public object Load()
        {
            // Returns null without touching the serializer when the helper check on the path
            // reports false.
            if (!class_GalveVia_Aggregate.bol_File_And_Directory_Check(p_str_XML_Path))
            {
                return null;
            }

            System.Xml.Serialization.XmlSerializer Serializer;
            if (p_typeA_Sub_Type == null)
            {
                Serializer = new System.Xml.Serialization.XmlSerializer(p_type_Main_Type);
            }
            else
            {
                Serializer = xs_Serializer(p_type_Main_Type, p_typeA_Sub_Type);
            }

            try
            {
                // The stream is opened read-only and closed by the using block before the catch
                // runs. This matters because the catch may delete the same file.
                using (System.IO.FileStream fs =
                        new System.IO.FileStream(p_str_XML_Path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    return Serializer.Deserialize(fs);
                }
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write("class_XML_IO : Load \r\n str_Path : " + p_str_XML_Path, ex);
                // A file that fails to deserialize is logged and then passed to the delete helper,
                // with flags taken from bol_Debug, before null is returned.
                class_GalveVia_Aggregate.bol_File_And_Directory_Delete(p_str_XML_Path, false, !class_Developer_LorviDor.bol_Debug, class_Developer_LorviDor.bol_Debug);
                return null;
            }
        }

        /// <summary>
        /// Has no logic and returns the constant false.
        /// </summary>
        public bool bol_XML_Changed()
        {
            return false;
        }



        /// <summary>
        /// XMLBind呼出し
        /// ※XMLBind_Targetの宣言は、XML_Class + Form
        /// </summary>
        public static void Bind<T>(T class_FromTarget, Form frm_ToTarget)
        {
            // Copies from the object to the form. Each public property is compared against every
            // control that ctrlA_GetAllControls returns for the form, and the control list is
            // fetched again for each property.
            class_Developer_LorviDor.Try(() =>
            {
                PropertyInfo[] propertyInfoA = class_FromTarget.GetType().GetProperties();

                for (int int_Counter = 0; int_Counter < propertyInfoA.Length; int_Counter++)
                {
                    PropertyInfo propertyInfo = propertyInfoA[int_Counter];
                    Control[] ctrlA_GetAllControl = class_InformationGet.ctrlA_GetAllControls(frm_ToTarget);
                    for (int int_Counter2 = 0; int_Counter2 < ctrlA_GetAllControl.Length; int_Counter2++)
                    {
                        Control ctrl = ctrlA_GetAllControl[int_Counter2];
                        // A pair matches only when Left(…, 4) of the control name and of the
                        // property name both equal the prefix and the two names are identical. For
                        // example, property "txt_Name" matches control "txt_Name", but "txt_Name"
                        // does not match "lbl_Name", and unprefixed properties are never bound.
                        Func<string, bool> fn = s =>
                        {
                            return class_GalveVia_Aggregate.Left(ctrl.Name, 4) == s
                            && class_GalveVia_Aggregate.Left(propertyInfo.Name, 4) == s
                            && ctrl.Name == propertyInfo.Name;
                        };

                        // The casts require a string property for txt_, a bool for chk_ and rdb_,
                        // and an int for cmb_. A different type throws inside the delegate passed
                        // to Try.
                        if (fn("txt_")) ctrl.Text = (string)propertyInfo.GetValue(class_FromTarget);
                        if (fn("chk_")) (ctrl as CheckBox).Checked = (bool)propertyInfo.GetValue(class_FromTarget);
                        if (fn("rdb_")) (ctrl as RadioButton).Checked = (bool)propertyInfo.GetValue(class_FromTarget);
                        if (fn("cmb_")) (ctrl as ComboBox).SelectedIndex = (int)propertyInfo.GetValue(class_FromTarget);
                    }
                }
            }, System.Reflection.MethodBase.GetCurrentMethod());

        }

        /// <summary>
        /// XMLBind呼出し
        /// ※XMLBind_Targetの宣言は、XML_Class + Form
        /// </summary>
        public static void Bind<T>(Form frm_FromTarget, T class_ToTarget)
        {
            // Copies in the reverse direction, from the form to the object. It uses the same name
            // and prefix matching as the overload above and writes each matched control's value
            // into the property.
            class_Developer_LorviDor.Try(() =>
            {
                PropertyInfo[] propertyInfoA = class_ToTarget.GetType().GetProperties();

                for (int int_Counter = 0; int_Counter < propertyInfoA.Length; int_Counter++)
                {
                    PropertyInfo propertyInfo = propertyInfoA[int_Counter];

                    Control[] ctrlA_GetAllControl = class_InformationGet.ctrlA_GetAllControls(frm_FromTarget);
                    for (int int_Counter2 = 0; int_Counter2 < ctrlA_GetAllControl.Length; int_Counter2++)
                    {
                        Control ctrl = ctrlA_GetAllControl[int_Counter2];
                        Func<string, bool> fn = s =>
                        {
                            return class_GalveVia_Aggregate.Left(ctrl.Name, 4) == s
                            && class_GalveVia_Aggregate.Left(propertyInfo.Name, 4) == s
                            && ctrl.Name == propertyInfo.Name;
                        };

                        if (fn("txt_")) propertyInfo.SetValue(class_ToTarget, ctrl.Text);
                        if (fn("chk_")) propertyInfo.SetValue(class_ToTarget, (ctrl as CheckBox).Checked);
                        if (fn("rdb_")) propertyInfo.SetValue(class_ToTarget, (ctrl as RadioButton).Checked);
                        // A cmb_ property receives SelectedIndex, the position in the list and not
                        // the text, so the property must be an int.
                        if (fn("cmb_")) propertyInfo.SetValue(class_ToTarget, (ctrl as ComboBox).SelectedIndex);
                    }
                }
            }, System.Reflection.MethodBase.GetCurrentMethod());

        }
    }

    /// <summary>
    /// XmlをX.beforeを継承したクラスに入れて、Xmlの読み書きを、修飾するクラス
    /// </summary>
    public class class_derivation_XML
    {

        //XmlIgnore属性は、シリアル化の影響を受けない
        [XmlIgnore]
        public Form cls_frm_Bind;

        /// <summary>
        /// XmlIgnore keeps the file path out of the XML that is written.
        /// </summary>
        [XmlIgnore]
        public string p_str_XML_Path { get; set; }

        [XmlIgnore]
        private Type p_type_Main_Type { get; set; }

        [XmlIgnore]
        private Type[] p_typeA_Sub_Type { get; set; }

        /// <summary>
        /// フィールドの代入 0 Type
        /// </summary>
        public void fn_InfoSet(string str_XML_Path, Form frm_BindTarget, params Type[] typeA_Sub_Type)
        {
            // GetType() returns the most-derived runtime type, so the serializer writes the
            // subclass's public members and not only this base class's.
            p_type_Main_Type = this.GetType();
            p_str_XML_Path = str_XML_Path;
            cls_frm_Bind = frm_BindTarget;
            // An empty params array is stored as null, which makes Save and Load use the uncached
            // single-type serializer.
            if (typeA_Sub_Type.Length == 0) p_typeA_Sub_Type = null;
            else p_typeA_Sub_Type = typeA_Sub_Type;
        }
        /// <summary>
        /// フィールドの代入し XMLをセット
        /// </summary>
        public void fn_InfoSet_And_Load(string str_XML_Path, Form frm_BindTarget, params Type[] typeA_Sub_Type)
        {
            // Load depends on the path and types set here, so fn_InfoSet has to run first.
            fn_InfoSet(str_XML_Path, frm_BindTarget, typeA_Sub_Type);
            Load();
        }

        /// <summary>
        /// XMLファイルへの保存（失敗時は false）
        /// </summary>
        public bool Save()
        {
            class_ArgsCheck cls_c = new class_ArgsCheck(System.Reflection.MethodInfo.GetCurrentMethod());
            // Without a usable path, as judged by class_ArgsCheck, the method returns false before
            // any serializer is built.
            if (!cls_c.bol_string_check(p_str_XML_Path)) return false;

            System.Xml.Serialization.XmlSerializer Serializer;
            if (p_typeA_Sub_Type == null) Serializer = new System.Xml.Serialization.XmlSerializer(p_type_Main_Type);
            else Serializer = class_XML.xs_Serializer(p_type_Main_Type, p_typeA_Sub_Type);

            // The object is serialized into memory first; on failure the error is logged and the
            // file is left as it was.
            using (var ms = new System.IO.MemoryStream())
            {
                // Serializes this instance, so its runtime type has to match the type recorded by
                // fn_InfoSet.
                try { Serializer.Serialize(ms, this); }
                catch (Exception ex) { class_Developer_LorviDor.Console_Write("class_XML_IO : Save \r\n str_Path : " + p_str_XML_Path, ex); return false; }
                // Errors from WriteAllBytes are not caught and reach the caller.
                System.IO.File.WriteAllBytes(p_str_XML_Path, ms.ToArray());
                return true;
            }
        }

        /// <summary>
        /// XMLから読み込み
        /// </summary>
        public void Load()
        {
            class_ArgsCheck cls_c = new class_ArgsCheck(System.Reflection.MethodInfo.GetCurrentMethod());
            // Returns silently when the path fails either the string check or the file check, and
            // leaves the current property values unchanged.
            if (!cls_c.bol_string_check(p_str_XML_Path)) return;
            if (!cls_c.bol_File_check(p_str_XML_Path)) return;

            System.Xml.Serialization.XmlSerializer Serializer;
            if (p_typeA_Sub_Type == null) Serializer = new System.Xml.Serialization.XmlSerializer(p_type_Main_Type);
            else Serializer = class_XML.xs_Serializer(p_type_Main_Type, p_typeA_Sub_Type);

            try
            {
                using (var fs = new System.IO.FileStream(p_str_XML_Path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Deserializes into a separate object and then copies values into this
                    // instance, because an object cannot replace itself.
                    object objXML = Serializer.Deserialize(fs);
                    // Both loops walk the public properties of the same runtime type, so each
                    // property is matched by its own name. Properties marked XmlIgnore are skipped
                    // so that the path and similar members keep their current values.
                    foreach (var prp_This in GetType().GetProperties())
                    {
                        foreach (var prp_XML in objXML.GetType().GetProperties())
                        {
                            if (
                                prp_This.Name == prp_XML.Name &&
                                prp_This.GetCustomAttributes(typeof(XmlIgnoreAttribute)).Count() == 0
                                )
                            {


                                // XML parsing normalizes line breaks to "\n", so txt_ properties
                                // get "\r\n" back for WinForms text boxes. For example, "a\nb"
                                // becomes "a\r\nb".
                                if (prp_This.Name.IndexOf("txt_") == 0)
                                    prp_This.SetValue(this, class_GalveVia_Aggregate.ToStr(prp_XML.GetValue(objXML)).Replace("\n", "\r\n"));
                                else
                                    prp_This.SetValue(this, prp_XML.GetValue(objXML));

                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write("class_XML_IO : Load \r\n str_Path : " + p_str_XML_Path, ex);
                // On any failure, including a failed property copy, the error is logged and the
                // file is passed to the delete helper. Properties already copied before the
                // failure keep their new values.
                class_GalveVia_Aggregate.bol_File_And_Directory_Delete(p_str_XML_Path, false, !class_Developer_LorviDor.bol_Debug, class_Developer_LorviDor.bol_Debug);
            }
        }


        /// <summary>
        /// フォームのコントロールにテキストをバインド
        /// </summary>
        public void BindToForm()
        {
            // Resolves to the object-to-form overload, which pushes this instance's values into
            // cls_frm_Bind's controls.
            Bind(this, cls_frm_Bind);
        }

        /// <summary>
        /// フォームのコントロールにテキストをバインド
        /// </summary>
        public void BindToXmlClass()
        {
            // Resolves to the form-to-object overload, which pulls the control values back into
            // this instance's properties.
            Bind(cls_frm_Bind, this);
        }

        /// <summary>
        /// フォームのコントロールを自動でバインド
        /// ★class_FromTargetとform_ToTargetの場合分け
        /// ※Bindの対象は,class_FromTargetの値になるため、Control側の命名規則にしたがって命名する
        /// </summary>
        public static void Bind<T>(T class_From, Form frm_To)
        {
            // The same matching as class_XML.Bind. A property is bound only when its name equals a
            // control name that starts with txt_, chk_, rdb_ or cmb_.
            class_Developer_LorviDor.Try(() =>
            {
                PropertyInfo[] propertyInfoA = class_From.GetType().GetProperties();

                for (int int_Counter = 0; int_Counter < propertyInfoA.Length; int_Counter++)
                {
                    PropertyInfo propertyInfo = propertyInfoA[int_Counter];
                    Control[] ctrlA_GetAllControl = class_InformationGet.ctrlA_GetAllControls(frm_To);
                    for (int int_Counter2 = 0; int_Counter2 < ctrlA_GetAllControl.Length; int_Counter2++)
                    {
                        Control ctrl = ctrlA_GetAllControl[int_Counter2];
                        Func<string, bool> fn = s =>
                        {
                            return class_GalveVia_Aggregate.Left(ctrl.Name, 4) == s
                            && class_GalveVia_Aggregate.Left(propertyInfo.Name, 4) == s
                            && ctrl.Name == propertyInfo.Name;
                        };

                        if (fn("txt_")) ctrl.Text = (string)propertyInfo.GetValue(class_From);
                        if (fn("chk_")) (ctrl as CheckBox).Checked = (bool)propertyInfo.GetValue(class_From);
                        if (fn("rdb_")) (ctrl as RadioButton).Checked = (bool)propertyInfo.GetValue(class_From);
                        if (fn("cmb_")) (ctrl as ComboBox).SelectedIndex = (int)propertyInfo.GetValue(class_From);


                    }
                }
            }, System.Reflection.MethodBase.GetCurrentMethod());

        }

        /// <summary>
        /// フォームのコントロールを自動でバインド
        /// ★class_FromTargetとform_ToTargetの場合分け
        /// ※Bindの対象は,class_FromTargetの値になるため、Control側の命名規則にしたがって命名する
        /// </summary>
        public static void Bind<T>(Form frm_From, T class_To)
        {
            // The reverse direction: each matched control's Text, Checked or SelectedIndex is
            // written into the property with the same name.
            class_Developer_LorviDor.Try(() =>
            {
                PropertyInfo[] propertyInfoA = class_To.GetType().GetProperties();

                for (int int_Counter = 0; int_Counter < propertyInfoA.Length; int_Counter++)
                {
                    PropertyInfo propertyInfo = propertyInfoA[int_Counter];

                    Control[] ctrlA_GetAllControl = class_InformationGet.ctrlA_GetAllControls(frm_From);
                    for (int int_Counter2 = 0; int_Counter2 < ctrlA_GetAllControl.Length; int_Counter2++)
                    {
                        Control ctrl = ctrlA_GetAllControl[int_Counter2];
                        Func<string, bool> fn = s =>
                        {
                            return class_GalveVia_Aggregate.Left(ctrl.Name, 4) == s
                            && class_GalveVia_Aggregate.Left(propertyInfo.Name, 4) == s
                            && ctrl.Name == propertyInfo.Name;
                        };

                        if (fn("txt_")) propertyInfo.SetValue(class_To, ctrl.Text);
                        if (fn("chk_")) propertyInfo.SetValue(class_To, (ctrl as CheckBox).Checked);
                        if (fn("rdb_")) propertyInfo.SetValue(class_To, (ctrl as RadioButton).Checked);
                        if (fn("cmb_")) propertyInfo.SetValue(class_To, (ctrl as ComboBox).SelectedIndex);

                    }
                }
            }, System.Reflection.MethodBase.GetCurrentMethod());

        }

    }

    /// <summary>
    /// Extension and static helpers that convert objects to and from XML text without going through
    /// a file.
    /// </summary>
    public static class class_sXML
    {




        /// <summary>
        /// XMLファイルに変換
        /// </summary>
        public static string str_Serialize<T>(this T toSerialize)
        {
            // The serializer is built from the runtime type, so toSerialize must not be null. This
            // call sits outside the try, so a failure here is not caught.
            System.Xml.Serialization.XmlSerializer xml = new System.Xml.Serialization.XmlSerializer(toSerialize.GetType());

            try
            {
                using (System.IO.StringWriter textWriter = new System.IO.StringWriter())
                {
                    xml.Serialize(textWriter, toSerialize);
                    return textWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write("class_sXML.str_Serialize<T>", ex);
                // A serialization failure is logged and returns null instead of a string.
                return null;
            }
        }

        /// <summary>
        /// XML文字列を解析して取得する
        /// </summary>
        public static void fn_Deserialize<T>(this string str_XML, ref T ref_T_ReturnXML)
        {
            // The incoming ref value must be non-null because its runtime type chooses the
            // serializer. On failure it is left unchanged.
            XmlSerializer serializer = new XmlSerializer(ref_T_ReturnXML.GetType());

            try
            {
                using (StringReader sr = new StringReader(str_XML))
                {

                    ref_T_ReturnXML = (T)serializer.Deserialize(sr);

                }
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write("class_sXML :  fn_Deserialize<T> \r\n【str_XML】\r\n" + str_XML, ex);
            }
        }


        /// <summary>
        /// XML文字列を解析して取得する
        /// </summary>
        public static void fn_Deserialize_File<T>(this string str_XML_Path, ref T ref_T_ReturnXML)
        {
            // A missing file returns immediately and leaves the ref value untouched.
            if (!File.Exists(str_XML_Path)) return;

            var strDeserializes = "";
            // The whole file is decoded with code page 932 into a string, and that string is then
            // parsed by fn_Deserialize.
            using (var reader = new StreamReader(new FileStream(str_XML_Path, FileMode.Open, FileAccess.Read), Encoding.GetEncoding(932)))
            {
                strDeserializes = reader.ReadToEnd();
            }
            strDeserializes.fn_Deserialize(ref ref_T_ReturnXML);
        }



        /// <summary>
        /// XML文字列を解析して取得する　フォーム側から呼ぶメソッド
        /// </summary>
        public static T Deserialize<T>(string str_XML) where T : new() // newを制限=>はインスタンスが生成可能な型
        {
            // The new instance serves both to supply the serializer's type and as the fallback
            // result.
            var T_ReturnXML = new T(); //初期化

            XmlSerializer serializer = new XmlSerializer(T_ReturnXML.GetType());

            try
            {
                using (StringReader sr = new StringReader(str_XML))
                {
                    T_ReturnXML = (T)serializer.Deserialize(sr);
                }
            }
            catch (Exception ex)
            {
                class_Developer_LorviDor.Console_Write("class_sXML :  T Deserialize<T> \r\n【str_XML】\r\n" + str_XML, ex);
            }

            // If parsing fails, the error is logged and the freshly constructed default T is
            // returned. For example, Deserialize<Settings>("bad") yields a new Settings.
            return T_ReturnXML;
        }
    }





    //クラスのインスタンスを、Xmlのシリアル化によりXMLファイルに変換することで、
    //Xmlをコマンドライン引数の文字列に変換する
    //
    //①型の宣言側で、コンストラクタのオーバーロードを使って処理を行う
    //②型の使用側で、簡潔に処理を記述する
    //
    //→Xmlをコマンドライン引数の文字列に変換する関数


    //①型の宣言側で、コンストラクタのオーバーロードを使って処理を行う

    /// <summary>各クラスをXMLのシリアル化で、コマンドライン引数の文字列に変換する</summary>
    public class class_XmlArgs
    {
        //インスタンスを、Xmlのシリアル化により、コマンドライン引数のパラメーター形式の文字列に変換する。
        [XmlIgnore]//プロパティに XmlIgnore 属性を適用して、要素をシリアル化しない様に指示する。
        public string GetThisSerialize_CommandLineParameter
        {
            get
            {
                // Serializes this instance through its runtime type and passes the XML to
                // str_ConversionToCommandLineParameter.
                return class_GalveVia_Aggregate.str_ConversionToCommandLineParameter(this.str_Serialize());
            }
        }

        //インスタンスを、Xmlのシリアル化により、コマンドライン引数のパラメーター形式の文字列に変換する。
        [XmlIgnore]
        public string GetThisSerialize
        {
            get
            {
                // Returns the XML for this instance's runtime type. If serialization fails,
                // str_Serialize returns null.
                return this.str_Serialize();
            }
        }


    }
}
