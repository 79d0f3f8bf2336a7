namespace MovieMaker.Models
{
    /// <summary>
    /// Tab kinds (…Material) and file kinds of MaterialModel._Type; Videos and VIDEO are one value.
    /// </summary>
    public enum MaterialType
    {
        MeidaMaterial,
        AudioMaterial,
        TextMaterial,
        TransitionMaterial,
        EffectMaterial,
        FilterMaterial,
        ElementsMaterial,
        MotionMaterial,
        VIDEO,
        Videos = VIDEO,
    }

    public enum MaterialEventType
    {
        AddMaterial,
        ReduceMaterial,
        ClearSelect,
        RefreshCategory,
        RefreshCategoryItems,
    }
}

namespace MovieMaker.Models.OperationFlow
{
    /// <summary>
    /// Panel of a request or an event. The names the panels request with are aliases of the names
    /// MaterialVM routes by.
    /// </summary>
    public enum MaterialCategoryType
    {
        Media,
        Audio,
        Text,
        Transition,
        Filter,
        Motion,
        Elements,
        VisualEffect,
        Effects = VisualEffect,
        title = Text,
        transitions = Transition,
        medias = Motion,
    }

    public enum OperateCommand
    {
        Import,
    }
}

namespace MovieMaker.Models.Model.ResourceUpdateModels
{
    /// <summary>
    /// Online resource kind; the names the panels pass are aliases of the names the translation
    /// prefix switch tests.
    /// </summary>
    public enum ResourceTypes
    {
        Audio,
        Music = Audio,
        Image,
        Media = Image,
        Text,
        Title = Text,
        Effect,
        Transition,
        LUTFilter,
        Filter = LUTFilter,
        Element,
        Elements = Element,
        Animation,
        Photo = Animation,
    }
}

namespace MovieMaker.Models.Model.EnumType
{
    public enum MessageTokenType
    {
        Project_New_Success_Token,
        Project_Open_Success_Token,
        ReShowGuide,
        SaveMaterialData_Token,
        ImportMediaMaterial_Token,
        AddFileToMediaModule_Token,
        MediaMaterial__AddSuccessId_Receive,
        MediaMaterial__RemoveId_Receive,
        MediaMaterial__CloseSelectedMenuOption_Receive,
        AddFileToMain_Token,
        MeterialElementsCmdAdd,
        TitleApply,
        AddMaterial,
        AddVisualEffectMaterial,
        CategoryFileReload,
        FiltersApplyToAll,
        FiltersApplyToSelected,
        MeterialEffectCmdAdd,
        ResourceCategoryRereaded,
        TransitionApplyAll,
        TransitionApplySelected,
        TransitionApply,
        MotionApply,
        MaterialPictureMouseMove,
    }
}

namespace MovieMaker.Models.Model.ProfessionalTrack.Enum
{
    public enum TrackItemType
    {
        VideoTrackItem,
        TransitionTrackItem,
        TitleTrackItem,
        VideoClip,
        ImageClip,
    }
}
